using System;
using Visio;
using System.Collections;
using MetaAuto;

namespace Xml2Visio
{
	/// <summary>
	/// Implements steps from 2.5 to 2.7
	/// </summary>
	public class Processor
	{
        /// <summary>
        /// Maps each State to its dropped Shape. Every state must be dropped and stored here before
        /// the connection pass reads it back.
        /// </summary>
        private Hashtable stateToShape;
        private Document stencil = null;
        private MetaAuto.Model model;
        /// <summary>
        /// This counter is static, so it is shared by all Processor instances and never reset.
        /// Placement continues across pages and automata. Five shapes go per row, 3 units apart.
        /// For example, counter 7 gives x = (7 % 5) * 3 = 6 and y = 7 / 5 = 1.
        /// </summary>
        private static int counter = 0;

        /// <summary>
        /// State shape (master) on the stencil
        /// </summary>

        private Visio.Master StateMaster
        {
            get
            {
                // Each master is looked up once and then cached. CreateVisioDocument must have set
                // stencil before the first access.
                if (stateMaster == null)
                {
                    stateMaster = stencil.Masters.get_ItemU("SWITCH_State");
                }
                return stateMaster;
            }
        }

        private Master stateMaster = null;

        /// <summary>
        /// group shape (master) on the stencil
        /// </summary>
        private Visio.Master GroupMaster
		{
			get
			{
				if(groupMaster == null)
				{ 
					groupMaster = stencil.Masters.get_ItemU("SW_StateGroup");
				}
				return groupMaster;
			}
		}
		private Master groupMaster = null;

		/// <summary>
		/// Connector 4 shape (master) on the stencil
		/// </summary>
		private Visio.Master ConnectorMaster
		{
			get
			{
				if(connectorMaster == null)
				{
					connectorMaster = stencil.Masters.get_ItemU("SW_Connector4");
				}
				return connectorMaster;
			}
		}

		private Master connectorMaster = null;
	
		public Processor()
		{
			stateToShape = new Hashtable();
		}

		/// <summary>
		/// Process automata (2.5)
		/// </summary>
		/// <param name="automata">link to the automata object (automata to be processed now)</param>
        /// <param name="automataPage">page on visio vsd we add the shapes</param>
		private void ProcessAutomata(Automata automata, Page automataPage)
		{
			// Only the direct children of MainState are dropped on the page. Deeper levels are
			// placed by ProcessState.
			foreach(State childState in automata.MainState.Children.Values)
			{
				/// <summary>
				/// define type of shape for the child state
				/// </summary>
				Visio.Master stateShapeMaster = null;
				// Leaf states get the plain state master, and states with children get the group
				// master.
				if(childState.Children.Count == 0)
				{
					stateShapeMaster = StateMaster;
				}
				else 
				{
					stateShapeMaster = GroupMaster;
				}

				/// <summary>
				/// Add state shape on the automata page
				/// </summary>
                /// A static counter makes sure states for au automata don't overlap
				Shape stateShape = automataPage.Drop(stateShapeMaster, (counter % 5) * 3, counter / 5);
                counter++;
					
				if(childState.Children.Count == 0)
				{
                    /// <summary>
                    /// Fill the state shape
                    /// </summary>
					FillStateShape(childState, stateShape);
				}
				else
				{
					ProcessState(childState, stateShape, automataPage);
				}

				/// <summary>
				/// Add state shape to the state mapping collection
				/// </summary>
				stateToShape[childState] = stateShape;
			}

            /// <summary>
            /// Process connections between child states
            /// </summary>
            ProcessConnections(automata, automataPage);
		}

        /// <summary>
        /// Implements stage 2.6
        /// </summary>
        /// <param name="automata"></param>
        private void ProcessConnections(Automata automata, Page automataPage)
		{
			// Connections are drawn only after every state on this page has a shape in
			// stateToShape.
			foreach( State childState in automata.MainState.Children.Values)
			{
                // Top-level states are not grouped. Every deeper level passes true.
                ProcessStateConnections(childState, false, automataPage);
            }
        }

        /// <summary>
        /// helper method, processes the child state and recursively
        /// all it's child states
        /// </summary>
        /// <param name="fromState"></param>
        private void ProcessStateConnections(State fromState, bool isGrouped, Page automataPage)
		{
			// A Hashtable returns null for a key that is missing, so every state taking part in a
			// connection must already be mapped.
			Shape fromShape = (Shape)stateToShape[fromState];

			foreach(State toState in fromState.Connections.Keys)
			{
				Shape toShape =(Shape) stateToShape[toState];

				foreach(Connector connection in fromState.Connections[toState])
				{
					// The drop position is arbitrary, because gluing both ends moves the
					// connector.
					Shape connectorShape = automataPage.Drop(ConnectorMaster, 1,1);
					FillConnector(connection, connectorShape);

					Visio.Cell fromCell = connectorShape.get_CellsSRC(1, 4, 0);
					// Both ends use the glue cell chosen by the source state's nesting, even when
					// the target state sits at a different level.
					if(isGrouped)
					{
						fromCell.GlueTo(fromShape.get_CellsSRC(7,0,0));
					}
					else
					{
						fromCell.GlueTo(fromShape.get_CellsSRC(1,1,0));
					}

					Visio.Cell toCell = connectorShape.get_CellsSRC(1, 4, 2);
					if(isGrouped)
					{
						toCell.GlueTo(toShape.get_CellsSRC(7,0,0));
					}
					else
					{
						toCell.GlueTo(toShape.get_CellsSRC(1,1,0));
					}
				}
			}
			// Recurses to every depth so connections from nested states are drawn too.
			foreach(State childState in fromState.Children.Values)
			{
				ProcessStateConnections(childState,true, automataPage);
			}
        }
        /// <summary>
        /// Recursive. A binary operation brackets both operands, and a unary operation brackets its
        /// single operand. An unknown condition type, or null, yields an empty string. With
        /// brackets "(" and ")" and operator "&amp;", a and b render as "(a)&amp;(b)".
        /// </summary>
        private string ProcessCondition(Condition condition)
        {
            string bracketLeft = model.Config.GetTransitionConditionBracketStart();
            string bracketRight = model.Config.GetTransitionConditionBracketEnd();
            if (condition is BinaryOperation)
            {
                return bracketLeft + ProcessCondition(condition.Left) + bracketRight
                    + model.Config.GetTransitionConditionBinaryOperation(((BinaryOperation)condition).Type)
                    + bracketLeft + ProcessCondition(condition.Right) + bracketRight;
            }
            else
            if (condition is UnaryOperation)
            {
                return model.Config.GetTransitionConditionUnaryOperation(((UnaryOperation)condition).Type)
                    + bracketLeft + ProcessCondition(condition.Left) + bracketRight;
            }
            else
            if (condition is ConditionNode)
            {
                return ((ConditionNode)condition).Node.FormatString(model.Config.GetTemplateByName(((ConditionNode)condition).Node.Type));
            }
            return "";
        }

        private void ProcessState(State state, Shape currentShape, IVPage automataPage)
		{
			foreach(State childState in state.Children.Values)
			{
				/// <summary>
				/// Define type of the shape for the childState
				/// </summary>
				Visio.Master stateShapeMaster = null;
				if(childState.Children.Count == 0)
				{
					stateShapeMaster = StateMaster;
				}
				else
				{
					stateShapeMaster = GroupMaster;
				}
				/// <summary>
				/// Add child state shape to the groupstate shape
				/// </summary>
				Shape stateShape = currentShape.Drop(stateShapeMaster, (counter % 5) * 3, counter / 5);
                counter++;
				// Lays out the group again after each drop, so its size follows its children.
				currentShape.Layout();
				if(childState.Children.Count == 0)
				{
                    /// <summary>
                    /// Fill the state shape
                    /// </summary>
					FillStateShape(childState,stateShape);
				}
				else
				{
					// A nested group's children go into its inner "SW_StateGroup" subshape, not
					// into the dropped shape itself.
					ProcessState(childState,stateShape.Shapes.get_ItemU("SW_StateGroup"), automataPage);
				}

				/// <summary>
				/// Add state shape to the state mapping collection
				/// </summary>
				stateToShape[childState] = stateShape;
			}
		}

        /// <summary>
        /// Deletes every page the new document starts with, so the only pages left are the ones
        /// added per automaton.
        /// </summary>
        private void RemoveAllPages(Document doc)
        {
            foreach (IVPage page in doc.Pages)
            {
                page.Delete(0);

            }
        }

		public void CreateVisioDocument(Model model, Document doc, Document stencil)
		{
			this.stencil = stencil;
            this.model = model;

			/// <summary>
			/// Remove page1. Page1 is added by default, but 
			/// we are going to add new page with automata name
			/// </summary>
            RemoveAllPages(doc);


			// Adds one page per automaton, named after it. Automata are drawn in the order the
			// model's collection yields them.
			foreach(Automata automata in model.Automatas.Values)
			{
				/// <summary>
				/// Insert new page into vsd document
				/// </summary>
				Page automataPage = doc.Pages.Add();
				automataPage.Name = automata.Name;

				/// <summary>
				/// Process the automata
				/// </summary>
				ProcessAutomata(automata, automataPage);
			}
		}
		/// <summary>
		/// Implements step 2.7(copyes the data from state to shape)
		/// </summary>
		/// <param name="state"></param>
		/// <param name="stateShape"></param>
		private void FillStateShape(State state, Shape stateShape)
		{
			// These subshape names must exist in the stencil masters.
			Shape stateName = stateShape.Shapes.get_ItemU("R.7");
			// Produces text in the form "Name. Description".
			stateName.Text = state.Name +". "+ state.Description;

			Shape stateActions = stateShape.Shapes.get_ItemU("state_actions");
			FillActionsShape(state.Action, model.Config.GetStateActionDelimeter(), stateActions);

			Shape stateAutomatas = stateShape.Shapes.get_ItemU("state_auto");
			FillActionsShape(state.InnerAutomata, model.Config.GetStateAutomatasDelimeter(), stateAutomatas);
		}
		private void FillActionsShape(ActionNode node, string delimeter, Shape shape)
		{
			// Every entry is followed by the delimiter, the last one included. For example,
			// actions A and B with ";" give "A;B;". A null node leaves the text empty.
			shape.Text = "";
			ActionNode ch = node;
			while(ch != null)
			{
				shape.Text += ch.Node.FormatString(model.Config.GetTemplateByName(ch.Node.Type));
				shape.Text += delimeter;
				ch = ch.Next;
			}
		}

        private void FillConnector(Connector connector, Shape connectorShape)
        {
            Shape actionShape = connectorShape.Shapes.get_ItemU("action");
            FillActionsShape(connector.Action, model.Config.GetTransitionOutputActionDelimeter(), actionShape);
            FillConditionShape(connector.Condition, connectorShape);
        }

        private void FillConditionShape(Condition condition, Shape shape)
        {
            // The condition text goes on the connector itself, while the actions go into its
            // "action" subshape.
            shape.Text = ProcessCondition(condition);
        }
    }
}
