/*
 * Checks that each assignment to C.Instance.PlayCameraSoundEnabled writes the value into G.Sk
 * under the property's own name, reads back through the property, and raises PropertyChanged with
 * that name.
 */
using System.Collections.Generic;
using AbSettings;
using CaptureAndTray.Utils;
using Xunit;

namespace CaptureAndTray.Tests
{
    public class SettingsKeptTests
    {
        [Fact]
        public void ViewmodelPropertyIsKeptUnderItsOwnName()
        {
            var changed = new List<string>();
            C.Instance.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Both values are written, so the stored entry changes at least once whatever it held
            // before.
            foreach (bool value in new[] { false, true })
            {
                C.Instance.PlayCameraSoundEnabled = value;
                // The default is the opposite of value, so this passes only if an entry under
                // exactly this name holds the new value.
                Assert.Equal(value, G.Sk.GetValue("PlayCameraSoundEnabled", !value));
                Assert.Equal(value, C.Instance.PlayCameraSoundEnabled);
            }
            // Exactly two notifications are expected, one for each assignment.
            Assert.Equal(new[] { "PlayCameraSoundEnabled", "PlayCameraSoundEnabled" }, changed);
        }
    }
}
