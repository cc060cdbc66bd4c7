using SOLRELIO.Common;
using SOLRELIO.Network;
using System;

namespace SOLRELIO.Localization
{
	/// <summary>
	/// Derived formatters declare IDisposable themselves, and the public Dispose below satisfies it
	/// for them.
	/// </summary>
	public class FormatterBase
	{
        /// <summary>
        /// Device to which to update the resources.
        /// </summary>
        public IDevice Device { get; set; }

		/// <summary>
		/// Gets/sets the formatter definition.
		/// </summary>
		public FormatterDefinition Definition { get; set; }

		/// <summary>
		/// Protected so only derived formatters can be constructed.
		/// </summary>
		protected FormatterBase()
		{
		}

		/// <summary>
		/// Does nothing here. Derived formatters override it when they need setup.
		/// </summary>
		public virtual void Initialize()
		{
		}

		#region IDispose Members

		public void Dispose()
		{
			Dispose(true);
			// Tells the runtime not to finalize this object after an explicit Dispose.
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
            // The formatter owns its Definition and disposes it together with itself.
            if (disposing && this.Definition != null)
            {
                this.Definition.Dispose();
            }
		}

		#endregion
	}

}
