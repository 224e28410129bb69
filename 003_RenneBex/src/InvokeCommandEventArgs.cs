using System;

namespace RenneBex {
	///<summary>Contains the data that InvokeCommand event occurs with.</summary>
	public class InvokeCommandEventArgs : EventArgs {
		private bool invocationProcessed;
		private readonly string command;

		///<summary>Constructs a new InvokeCommandEventArgs instance.</summary>
		///<param name="command">The command to be invoked.</param>
		public InvokeCommandEventArgs( string command ) {
			// The command is stored as given and never changes for the life of these event args.
			this.command = command;
		}

		///<summary>Gets the command to be invoked.</summary>
		public string Command {
			get { return command; }
		}

		///<summary>Tells whether the invocation has been processed and no default processing should occur in that case.</summary>
		public bool InvocationProcessed {
			get { return invocationProcessed; }
			// Handlers set this to true to signal that they have handled the command; it starts
			// false, so default processing runs unless a handler sets it.
			set { invocationProcessed = value; }
		}
	}
}
