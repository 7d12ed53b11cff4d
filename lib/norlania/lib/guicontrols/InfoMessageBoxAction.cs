/*
 * Holds an immutable named choice made of two flags, stop and deliver, from which the other
 * properties are derived; the internal constructor limits creation to its own assembly.
 */
#region Using directives
#endregion

namespace norlania.lib.guicontrols
{
	public sealed class InfoMessageBoxAction
	{
		private string name;

		private bool stop;

		private bool deliver;

		internal InfoMessageBoxAction( string _name, bool _stop, bool _deliver )
		{
			stop = _stop;
			name = _name;
			deliver = _deliver;
		}

		public bool Deliver
		{
			get
			{
				return deliver;
			}
		}

		public bool Stop
		{
			get
			{
				return stop;
			}
		}

		/// <summary>
		/// Always the inverse of Stop.
		/// </summary>
		public bool Continue
		{
			get
			{
				return !stop;
			}
		}

		public bool DeliverAndContinue
		{
			get
			{
				return !stop && deliver;
			}
		}

		public bool DeliverAndStop
		{
			get
			{
				return stop && deliver;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}
	}
}
