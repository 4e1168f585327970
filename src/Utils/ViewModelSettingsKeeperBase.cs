/*
 * Gives view models property helpers that store values in the settings keeper under the property's
 * own name. A setter calls InvokeSkPropertyChanged, which stores the value when the property's
 * type matches the overload and then raises the change notification. A getter calls GetSkValue
 * with a default to read the stored value back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CaptureAndTray.Utils
{
    public class ViewModelSettingsKeeperBase : AbSettings.ViewModelBase
    {
        /// <summary>
        /// Hook into the SK to keep track of viewmodel property and the seetings keeper
        /// </summary>
        /// <param name="value"></param>
        public void InvokeSkPropertyChanged(string value, [CallerMemberName] string propertyName = null)
        {
            try
            {
                // CallerMemberName supplies the calling property's name. An unknown name leaves
                // skPropertyInfo null, and the resulting exception goes to ReportBug with no
                // notification raised.
                System.Reflection.PropertyInfo skPropertyInfo = this.GetType().GetProperty(propertyName);
                
                if (skPropertyInfo.PropertyType == typeof(string))
                {
                    AbSettings.G.Sk.SetEntry(propertyName, value);
                }

                // Reads the property back through its getter. For a non-string property this cast
                // throws, so ReportBug runs in place of the notification.
                AbSettings.G.log((string)skPropertyInfo.GetValue(this, null));

                base.InvokePropertyChanged(propertyName);
            }
            catch (Exception e)
            {
                C.ReportBug(e);
            }
        }

        public void InvokeSkPropertyChanged(bool value, [CallerMemberName] string propertyName = null)
        {
            try
            {
                System.Reflection.PropertyInfo skPropertyInfo = this.GetType().GetProperty(propertyName);

                // On a type mismatch nothing is stored, but the change notification is still
                // raised.
                if (skPropertyInfo.PropertyType == typeof(bool))
                {
                    AbSettings.G.Sk.SetEntry(propertyName, value);
                }

                base.InvokePropertyChanged(propertyName);
            }
            catch (Exception e)
            {
                C.ReportBug(e);
            }
        }

        public void InvokeSkPropertyChanged(int value, [CallerMemberName] string propertyName = null)
        {
            try
            {
                System.Reflection.PropertyInfo skPropertyInfo = this.GetType().GetProperty(propertyName);

                if (skPropertyInfo.PropertyType == typeof(int))
                {
                    AbSettings.G.Sk.SetEntry(propertyName, value);
                }

                base.InvokePropertyChanged(propertyName);
            }
            catch (Exception e)
            {
                C.ReportBug(e);
            }
        }

        public string GetPropertyName()
        {
            // Frame 2 is the caller of GetSkValue(), normally a property getter such as get_Theme;
            // removing the first four characters yields Theme. This works only when the call chain
            // is exactly getter, GetSkValue, GetPropertyName.
            return new System.Diagnostics.StackFrame(2).GetMethod().Name.Remove(0, 4); 
        }

        public object GetSkValue()
        {
            // Falls back to an empty string when no entry is stored.
            return AbSettings.G.Sk.GetValue(this.GetPropertyName(), string.Empty);
        }

        public string GetSkValue(string defaultValue, [CallerMemberName] string propertyName = null)
        {
            return AbSettings.G.Sk.GetValue(propertyName, defaultValue);
        }

        public bool GetSkValue(bool defaultValue, [CallerMemberName] string propertyName = null)
        {
            return AbSettings.G.Sk.GetValue(propertyName, defaultValue);
        }

        public int GetSkValue(int defaultValue, [CallerMemberName] string propertyName = null)
        {
            return AbSettings.G.Sk.GetValue(propertyName, defaultValue);
        }
    }
}
