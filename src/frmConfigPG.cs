/*
 * An empty window titled Configuracion, with no controls or handlers.
 */
using System;
using System.Windows.Forms;

namespace GARLAVIO
{
    public class frmConfigPG : Form
    {
        public frmConfigPG()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Name = "frmConfigPG";
            this.Text = "Configuracion";
        }
    }
}
