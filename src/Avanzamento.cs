using System.Windows.Forms;

namespace UrbiUpComponent
{
    /// <summary>
    /// Finestra di avanzamento guidata da FinestraAvanzamento.
    /// </summary>
    public partial class Avanzamento : Form
    {
        public Avanzamento()
        {
            InitializeComponent();
        }
    }
}
