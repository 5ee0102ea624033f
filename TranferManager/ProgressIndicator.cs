/*
 * Draws a transfer's progress as a horizontal bar split into segments, one for each transfer part.
 * Each segment is as wide as its part's share of the total weight and is filled as far as that
 * part's completion. Setting Transfer or resizing the control repaints it. With no transfer or an
 * unknown total, the bar is grey; any exception while painting stops the transfer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using TransferLibrary.Interfaces;
using TransferLibrary;
using System.Linq;

namespace TranferManager
{
    public class ProgressIndicator : Control
    {
        private ITransfer transfer;
        private IContainer components;

        public ProgressIndicator()
        {
            components = null;
            InitializeComponent();
            Resize += (s,e) => Invalidate();
        }

        public ITransfer Transfer
        {
            get { return transfer; }
            set
            {
                transfer = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            var g = args.Graphics;
            var rect = ClientRectangle;
            long pos = 0;
            if (transfer != null && transfer.BytesTotal.HasValue)
            {
                try
                {
                    var prog = transfer.GetProgress().GetDetails();
                    var total = prog.Sum(p => p.Weight);
                    // Weight units per pixel. For example, a 200-pixel bar with weights 50 and 150
                    // gives a ratio of 1.0, so the parts span pixels 0–50 and 50–200.
                    var widthRatio = (double)total / rect.Width;
                    for (int i = 0; i < prog.Length; i++)
                    {
                        var pt = prog[i];
                        Brush brush;
                        // Parts still starting are drawn in navy, and all other states in blue.
                        if (pt.State == FileTransferPartState.Starting) brush = Brushes.Navy; else brush = Brushes.Blue;
                        var partStart = (int)(pos / widthRatio);
                        var partEnd = (int)((pos + pt.Weight) / widthRatio);
                        // A part narrower than one pixel draws nothing, but its weight still
                        // advances pos.
                        if (partEnd > partStart)
                        {
                            // Completed scales the part's weight. In the example above, Completed
                            // 0.5 on the first part gives a filledEnd of 25 and a filledWidth of
                            // 26, and white then covers the remaining 25 pixels.
                            var filledEnd = (int)((pos + pt.Completed * pt.Weight) / widthRatio);
                            var filledWidth = filledEnd - partStart + 1;
                            if (pt.Completed == 0)
                                filledWidth = 0;
                            if (filledWidth > 0)
                            {
                                g.FillRectangle(brush, partStart, 0, filledWidth, rect.Height);
                            }
                            if (filledEnd < partEnd)
                            {
                                g.FillRectangle(Brushes.White, partStart + filledWidth, 0, partEnd - filledEnd, rect.Height);
                            }
                        }
                        pos += pt.Weight;
                    }
                }
                catch (Exception exc) 
                {
                    // A painting failure is handed to the transfer to stop it, and the border is
                    // still drawn after it.
                    transfer.StopOnError(exc);
                }
            }
            else
            {
                g.FillRectangle(Brushes.LightGray, rect);
            }
            // Width and Height are reduced by one so the outline's right and bottom edges fall
            // inside the client area.
            g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
