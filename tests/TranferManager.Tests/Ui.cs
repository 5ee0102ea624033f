using System.Linq;
using System.Windows.Forms;
using TranferManager.UI;
using TransferLibrary;
using TransferLibrary.Interfaces;
using Xunit;

namespace TranferManager.Tests
{
    /// <summary>
    /// What a person sees of the main window and does in it.
    /// </summary>
    static class Ui
    {
        public static TransfersGrid TransfersGrid(Form1 main) => Priv.Get<TransfersGrid>(main, "transfersGrid");

        public static DataGridView Grid(Form1 main) => Priv.Get<DataGridView>(TransfersGrid(main), "grid");

        /// <summary>The rows of the transfers grid, as shown.</summary>
        public static TransfersGrid.TrShadow[] Rows(Form1 main)
        {
            return Grid(main).Rows.Cast<DataGridViewRow>()
                .Select(r => (TransfersGrid.TrShadow)((IAdvancedRow)r.DataBoundItem).Component).ToArray();
        }

        /// <summary>Selects the rows of these transfers, as clicks with Ctrl do.</summary>
        public static void Select(Form1 main, params ITransfer[] transfers)
        {
            var grid = Grid(main);
            grid.ClearSelection();
            foreach (DataGridViewRow row in grid.Rows)
                if (transfers.Contains(((TransfersGrid.TrShadow)((IAdvancedRow)row.DataBoundItem).Component).Transfer))
                    row.Selected = true;
            App.Pump();
        }

        /// <summary>Clicks a button of the main window's tool bar; it has to be enabled.</summary>
        public static void Press(Form1 main, string mainButton)
        {
            var button = Priv.Get<MainButton>(main, mainButton);
            Assert.True(button.Enabled, mainButton + " is disabled");
            button.Controls.OfType<Button>().Single().PerformClick();
            App.Pump();
        }

        public static bool IsEnabled(Form1 main, string mainButton) => Priv.Get<MainButton>(main, mainButton).Enabled;

        /// <summary>Sets a text box of a form, as typing into it does.</summary>
        public static void Type(object form, string textBox, string text)
        {
            Priv.Get<Control>(form, textBox).Text = text;
        }
    }
}
