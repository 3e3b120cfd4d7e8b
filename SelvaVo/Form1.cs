/*
 * Topmost wait window; CreateJPK uses its handle as the certificate picker's owner.
 */
using System.Windows.Forms;

namespace SelvaVo
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
