/*
 * Builds automata objects from a model XML document. For each automata element, the states are
 * loaded depth-first into a tree under the automata's main state and, at the same time, into one
 * flat name lookup. Only after that are the transition elements resolved through that lookup into
 * connectors on the source state. Action lists become linked chains, and conditions become
 * operator trees. The config is read when the model is constructed, before any loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace MetaAuto
{
    /// <summary>
    /// The automatas of a source document, and the config used to write them.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Keyed by automata name; a repeated name overwrites the earlier entry.
        /// </summary>
        public OrderedDictionary<string, Automata> Automatas { get; } = new OrderedDictionary<string, Automata>();
        public Config Config { get; }

        public Model()
        {
            Config = new Config();
        }

        public Model(string configFile)
        {
            Config = new Config(configFile);
        }

        public void LoadXml(XmlDocument document)
        {
            foreach (XmlElement automataElement in document.SelectNodes("/model/automata"))
            {
                Automata automata = new Automata { Name = automataElement.GetAttribute("name") };
                // One lookup covers all nesting levels, so a transition may join states at
                // different depths, as 1 to 21 in the tests. A name repeated at any depth resolves
                // to the state loaded last.
                Dictionary<string, State> states = new Dictionary<string, State>();
                LoadStates(automataElement, automata.MainState, states);
                // Only transition elements directly under the automata element are read.
                foreach (XmlElement transition in automataElement.SelectNodes("transition"))
                {
                    State from = FindState(states, transition.GetAttribute("from"), automata);
                    State to = FindState(states, transition.GetAttribute("to"), automata);
                    // Transitions that share a source and a target share one list, in source
                    // order.
                    if (!from.Connections.ContainsKey(to))
                        from.Connections[to] = new ArrayList();
                    from.Connections[to].Add(new Connector
                    {
                        Action = LoadActions(transition, "action"),
                        Condition = LoadCondition((XmlElement)transition.SelectSingleNode("condition/*")),
                    });
                }
                // The automata is added only after every transition resolves. An unknown state
                // throws and leaves the earlier automatas already added.
                Automatas[automata.Name] = automata;
            }
        }

        private static State FindState(Dictionary<string, State> states, string name, Automata automata)
        {
            if (!states.TryGetValue(name, out State state))
                throw new Exception(String.Format("Transition names unknown state '{0}' of automata '{1}'", name, automata.Name));
            return state;
        }

        /// <summary>
        /// Loads the child states of the element into parent, at any depth.
        /// </summary>
        private static void LoadStates(XmlElement element, State parent, Dictionary<string, State> states)
        {
            foreach (XmlElement stateElement in element.SelectNodes("state"))
            {
                State state = new State
                {
                    Name = stateElement.GetAttribute("name"),
                    Description = stateElement.GetAttribute("description"),
                    Action = LoadActions(stateElement, "action"),
                    InnerAutomata = LoadActions(stateElement, "innerAutomata"),
                };
                parent.Children[state.Name] = state;
                states[state.Name] = state;
                LoadStates(stateElement, state, states);
            }
        }

        /// <summary>
        /// Chains the child elements with the given name in their order; null when there are none.
        /// </summary>
        private static ActionNode LoadActions(XmlElement element, string name)
        {
            ActionNode first = null;
            // Walking the elements backwards and prepending keeps the chain in source order: for
            // z1, z2 the loop builds z2 first, then z1 pointing to it.
            foreach (XmlElement nodeElement in element.SelectNodes(name).Cast<XmlElement>().Reverse())
                first = new ActionNode { Node = LoadNode(nodeElement), Next = first };
            return first;
        }

        private static Node LoadNode(XmlElement element)
        {
            return new Node { Type = element.GetAttribute("type"), Name = element.GetAttribute("name") };
        }

        private static Condition LoadCondition(XmlElement element)
        {
            // A null element or an unknown element name gives null, and a missing operand becomes
            // null the same way.
            switch (element?.Name)
            {
                case "binaryOperation":
                    return new BinaryOperation
                    {
                        Type = element.GetAttribute("type"),
                        Left = LoadCondition((XmlElement)element.SelectSingleNode("*[1]")),
                        Right = LoadCondition((XmlElement)element.SelectSingleNode("*[2]")),
                    };
                // Only the first child is read; Right stays null.
                case "unaryOperation":
                    return new UnaryOperation
                    {
                        Type = element.GetAttribute("type"),
                        Left = LoadCondition((XmlElement)element.SelectSingleNode("*[1]")),
                    };
                case "node":
                    return new ConditionNode { Node = LoadNode(element) };
            }
            return null;
        }
    }
}
