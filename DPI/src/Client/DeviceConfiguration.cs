using System;
using System.Linq;
using System.Reflection;
using SOLRELIO.Configuration;
using SOLRELIO.Common;

namespace SOLRELIO.Client
{
    /// <summary>
    /// The Device Configuration provides functionality related to the configuration for navigation and widgets.
    /// </summary>
	public class DeviceConfiguration : Configuration.Configuration
    {
        #region "Public Methods"

		/// <summary>
		/// Gets a Widget Defintition from the Widget Section of a configuration.
		/// </summary>
		/// <param name="name">Name of the Widget Definition being requested.</param>
		/// <returns></returns>
		public SOLRELIO.Common.WidgetDefinition GetWidgetDefinition(string name)
		{
			// A missing "widgetSection" is not an error; the method returns null, the same as an
			// unknown name.
			Configuration.Section section = GetSection("widgetSection");
			WidgetDefinition widget = null;			
			// The try covers only the element lookup; an exception from GetSection above is not
			// caught here and reaches the caller.
			try
			{
				// The "as" cast also gives null when the element exists but is not a
				// WidgetDefinition.
				if (section != null)				
				    widget = section.GetElement(name) as WidgetDefinition;
			}
			catch (Exception ex)
			{				
				// Lookup errors are logged and swallowed, so callers see only a null result and
				// must check for it.
				SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
											System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
											"Error while loading the widget " + name, ex);
			}

            // Null here means a missing section, an unknown name, an element of another type or a
            // logged failure.
            return widget;
		}

		/// <summary>
		/// Gets a MenuGroup Definition from the Navigation Section of a configuration.
		/// </summary>
		/// <param name="name">Name of the MenuGroup Definition being requested.</param>
		/// <returns></returns>
		public SOLRELIO.Common.MenuGroupDefinition GetMenuGroupDefinition(string name = "MainMenuGroup")
		{
			// Without a name argument this looks up "MainMenuGroup"; a missing "navigationSection"
			// gives null.
			Configuration.Section section = GetSection("navigationSection");
            MenuGroupDefinition menuGroup = null;			
			// As in GetWidgetDefinition, GetSection runs outside the try, so only lookup errors
			// are logged and swallowed.
			try
			{
				// Skipping the lookup for a null section logs nothing.
				if (section != null)				
					menuGroup = section.GetElement(name) as MenuGroupDefinition;
			}
			catch (Exception ex)
			{                
				// As with widgets, failures are logged and null is returned rather than thrown.
				SOLRELIO.Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId,
											System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name,
											"Error while loading the Navigation Section " + name, ex);
			}
			// Null also results when the named element exists but is not a MenuGroupDefinition.
			return menuGroup;
		}

        #endregion

        #region "Protected Methods"

		/// <summary>
		/// Releases the resources used by this <see cref="DeviceConfiguration"/> class.
		/// </summary>
		/// <param name="isDisposable">If <c>true</c>, the object will be disposed; otherwise, the object will be returned to the pool.</param>
		protected override void Dispose(bool isDisposable)
        {
			// This adds nothing to the base disposal.
			base.Dispose(isDisposable);
        }

        #endregion
    }
}
