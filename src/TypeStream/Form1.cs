/*
 * Main window holding one TypeStreamControl docked to fill its client area, with the window kept
 * at least 800 by 600.
 */
using DorraBex;

namespace TypeStream
{
    public class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; base disposal then releases the child
            // controls, including the TypeStreamControl.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TypeStreamControl typeStreamControl1;

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            typeStreamControl1 = new TypeStreamControl();
            SuspendLayout();
            // 
            // typeStreamControl1
            // 
            typeStreamControl1.BackColor = SystemColors.Control;
            typeStreamControl1.Dock = DockStyle.Fill;
            typeStreamControl1.Location = new Point(0, 0);
            typeStreamControl1.Name = "typeStreamControl1";
            typeStreamControl1.Size = new Size(892, 561);
            typeStreamControl1.TabIndex = 0;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(892, 561);
            Controls.Add(typeStreamControl1);
            MinimumSize = new Size(800, 600);
            Name = "Form1";
            Text = "Form1";
            ResumeLayout(false);
        }

        #endregion
    }
}
