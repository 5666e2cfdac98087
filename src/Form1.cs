/*
 * Defines an 800x450 Windows Forms window whose settings come from InitializeComponent.
 */
using System.Windows.Forms;

namespace Telescape
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            // Creates the components container that Dispose later releases.
            InitializeComponent();
        }
    }
}
