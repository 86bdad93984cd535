// Stand-in for the phone's soft keyboard (Microsoft.WindowsCE.Forms.InputPanel of the .NET
// Compact Framework). There is no soft keyboard here: Enabled is only kept.
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
    public class InputPanel : Component
    {
        public InputPanel(IContainer container)
        {
            container.Add(this);
        }

        public bool Enabled { get; set; }
    }
}
