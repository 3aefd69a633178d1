using System;
using System.Windows.Forms;

namespace GarreRaHost
{
    // The web page's part: a window that holds one GarreRa control, as the browser does.
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "GarreRa";
            GarreRa.GarreRa control = new GarreRa.GarreRa();
            control.Dock = DockStyle.Fill;
            form.ClientSize = control.Size;
            form.Controls.Add(control);
            Application.Run(form);
        }
    }
}
