using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VelmeVik
{
    /// <summary>
    /// Modal viewer of a PDF held in memory: every page one under another, a side panel with the
    /// signatures when VerifySignature is on, and the buttons that end the dialog.
    /// </summary>
    public class PdfViewerForm : Form
    {
        #region Public members
        public bool VerifySignature { get; set; }
        public List<PadesSignature> Signatures { get; set; } = new List<PadesSignature>();
        public PadesSignature.VerifyResult FileStatus { get; set; } = PadesSignature.VerifyResult.UnknownStatus;
        #endregion Public members

        public PdfViewerForm(byte[] content, bool confirmMode, bool verifySignature)
        {
            VerifySignature = verifySignature;
            Text = Txt.Get(Msg.Viewer);
            Size = new Size(1000, 800);
            StartPosition = FormStartPosition.CenterParent;

            #region Pages
            FlowLayoutPanel pages = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.Gray };
            using (IDocReader reader = DocLib.Instance.GetDocReader(content, new PageDimensions(1.5)))
            {
                for (int i = 0; i < reader.GetPageCount(); i++)
                {
                    using (IPageReader page = reader.GetPageReader(i))
                    {
                        pages.Controls.Add(new PictureBox { Image = ToBitmap(page), SizeMode = PictureBoxSizeMode.AutoSize, BackColor = Color.White });
                    }
                }
            }
            Controls.Add(pages);
            #endregion Pages

            #region Buttons
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            if (confirmMode)
            {
                buttons.Controls.Add(new Button { Text = Txt.Get(Msg.Decline), DialogResult = DialogResult.No, AutoSize = true });
                buttons.Controls.Add(new Button { Text = Txt.Get(Msg.Confirm), DialogResult = DialogResult.Yes, AutoSize = true });
            }
            else
            {
                buttons.Controls.Add(new Button { Text = Txt.Get(Msg.Close), DialogResult = DialogResult.OK, AutoSize = true });
            }
            Controls.Add(buttons);
            #endregion Buttons
        }

        /// <summary>
        /// The callers set the signatures after the constructor, so the panel is filled here.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (VerifySignature)
            {
                Panel side = new Panel { Dock = DockStyle.Right, Width = 380 };
                side.Controls.Add(SignatureTree(Signatures));
                side.Controls.Add(new Label { Dock = DockStyle.Top, Height = 30, Text = Txt.Get(Msg.DocumentStatus) + ": " + PadesSignature.VerifyResultToString(FileStatus) });
                Controls.Add(side);
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Each signature's tree under a root node named by its number.
        /// </summary>
        internal static TreeView SignatureTree(List<PadesSignature> signatures)
        {
            TreeView tree = new TreeView { Dock = DockStyle.Fill };
            for (int i = 0; i < signatures.Count; i++)
            {
                TreeNode node = signatures[i].ToTreeNode();
                node.Text = Txt.Get(Msg.Signature) + " " + (i + 1);
                tree.Nodes.Add(node);
            }
            return tree;
        }

        /// <summary>
        /// pdfium renders BGRA rows without padding, which is the layout of a 32bpp ARGB bitmap.
        /// </summary>
        private static Bitmap ToBitmap(IPageReader page)
        {
            byte[] raw = page.GetImage();
            Bitmap bitmap = new Bitmap(page.GetPageWidth(), page.GetPageHeight(), PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(raw, 0, data.Scan0, raw.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }
    }
}
