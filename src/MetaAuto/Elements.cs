using System.Collections;
using System.Collections.Generic;

namespace MetaAuto
{
    /// <summary>
    /// Named item of a given type (action, inner automata, input variable, event).
    /// </summary>
    public class Node
    {
        public string Type { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Puts the node's name into the template at {0}.
        /// </summary>
        public string FormatString(string template)
        {
            // Every {0} is replaced and the rest of the template stays as written, so other braces
            // need no escaping, unlike String.Format.
            return template.Replace("{0}", Name);
        }
    }

    /// <summary>
    /// Chain of nodes, in the order of the source.
    /// </summary>
    public class ActionNode
    {
        public Node Node { get; set; }
        public ActionNode Next { get; set; }
    }

    /// <summary>
    /// Binary operations use Left and Right, unary ones only Left, and condition nodes neither. A
    /// missing operand stays null.
    /// </summary>
    public abstract class Condition
    {
        public Condition Left { get; set; }
        public Condition Right { get; set; }
    }

    public class BinaryOperation : Condition
    {
        public string Type { get; set; }
    }

    /// <summary>
    /// Operation with one operand, kept in Left.
    /// </summary>
    public class UnaryOperation : Condition
    {
        public string Type { get; set; }
    }

    public class ConditionNode : Condition
    {
        public Node Node { get; set; }
    }

    /// <summary>
    /// One transition. Action is null when it has no actions, and Condition is null when it has no
    /// condition.
    /// </summary>
    public class Connector
    {
        public ActionNode Action { get; set; }
        public Condition Condition { get; set; }
    }

    public class State
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ActionNode Action { get; set; }
        public ActionNode InnerAutomata { get; set; }
        /// <summary>
        /// Keyed by state name, so a later child with the same name replaces the earlier one.
        /// </summary>
        public OrderedDictionary<string, State> Children { get; } = new OrderedDictionary<string, State>();

        /// <summary>
        /// Target state to the list of connectors that lead to it.
        /// </summary>
        public OrderedDictionary<State, ArrayList> Connections { get; } = new OrderedDictionary<State, ArrayList>();
    }

    public class Automata
    {
        public string Name { get; set; }

        /// <summary>
        /// State whose children are the automata's top-level states.
        /// </summary>
        public State MainState { get; } = new State();
    }
}
