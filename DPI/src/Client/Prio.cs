/*
 * Pairs a data reference with an integer priority so it can sit in a C5 priority queue, which
 * orders items by priority alone and keeps each item's queue handle in Handle.
 */
#region Using Directives

using System;

using C5;

#endregion

namespace SOLRELIO.Client
{
	public class Prio<D> : IComparable<Prio<D>> where D : class
	{
		#region Fields

		IPriorityQueueHandle<Prio<D>> _Handle;
		public readonly D data;
		public int priority;

		#endregion

		#region Properties


		public IPriorityQueueHandle<Prio<D>> Handle
		{
			get { return _Handle; }
			set { _Handle = value; }
		}

		#endregion
		#region Constructor

		public Prio(D data, int priority)
		{
			this.data = data;
			this.priority = priority;
		}

		#endregion

		#region Methods

		public int CompareTo(Prio<D> that)
		{
			if (that == null)
			{
				// A null other sorts before this instance, so any positive value works here.
				return 4;
			}
			else
			{
				return this.priority.CompareTo(that.priority);
			}
		}

		public bool Equals(Prio<D> that)
		{
			return this.priority == that.priority;
		}

		/// <summary>
		/// The operators return a new Prio with the same data and shifted priority; the Handle is
		/// not carried over.
		/// </summary>
		public static Prio<D> operator +(Prio<D> tp, int delta)
		{
			return new Prio<D>(tp.data, tp.priority + delta);
		}

		public static Prio<D> operator -(Prio<D> tp, int delta)
		{
			return new Prio<D>(tp.data, tp.priority - delta);
		}

		public override String ToString()
		{
			return string.Format("{0}[{1}]", data, priority);
		}

		#endregion
	}
}
