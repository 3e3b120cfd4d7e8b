// Stand-in for X509Certificate2UI, whose SelectFromCollection throws NotImplementedException under
// Mono. Linked into each exe only when not building on Windows (this source type then wins over
// the framework's, warning CS0436). A plain dialog listing the certificates: the first one is
// selected, OK is the accept button, Cancel returns an empty collection.
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates,
            string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form dialog = new Form())
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill, SelectionMode = selectionFlag == X509SelectionFlag.MultiSelection ? SelectionMode.MultiExtended : SelectionMode.One };
                foreach (X509Certificate2 certificate in certificates)
                    list.Items.Add(certificate.GetNameInfo(X509NameType.SimpleName, false) + " (" + certificate.GetNameInfo(X509NameType.SimpleName, true) + ", " + certificate.NotAfter.ToShortDateString() + ")");
                if (list.Items.Count > 0)
                    list.SelectedIndex = 0;
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                Button cancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                buttons.Controls.Add(ok);
                buttons.Controls.Add(cancel);
                dialog.Controls.Add(list);
                dialog.Controls.Add(new Label { Dock = DockStyle.Top, Text = message });
                dialog.Controls.Add(buttons);
                dialog.Text = title;
                dialog.Size = new Size(480, 300);
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.TopMost = true;
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog() == DialogResult.OK)
                    foreach (int index in list.SelectedIndices)
                        selected.Add(certificates[index]);
            }
            return selected;
        }
    }
}
