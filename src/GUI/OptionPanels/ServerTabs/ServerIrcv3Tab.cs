/*
 * Builds a scrolling page of IRCv3 options: four check boxes and one drop-down list, each spanning
 * both columns of a five-row table and exposed as controls through read-only properties. The
 * meaning of the combo's index rests on the order of its items, which the constructor adds after
 * InitializeComponent creates the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZensaLix.GUI.Controls;

namespace ZensaLix.GUI.OptionPanels.ServerTabs
{
    /// <summary>
    /// Page of the IRCv3 options. ShowEchoMessage index 0 shows an own message when it is sent
    /// and 1 when the server echoes it.
    /// </summary>
    internal class ServerIrcv3Tab : Controls.NewTabControl.Tab
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CustomCheckBox useEchoMessage;
        private CustomComboBox showEchoMessage;
        private CustomCheckBox disconnectSaslError;
        private CustomCheckBox useSts;
        private CustomCheckBox useServerTime;

        internal ServerIrcv3Tab()
        {
            AutoScroll = true;
            InitializeComponent();

            useEchoMessage.Text = Language.UseEchoMessageWhenAvailable;
            // Swapping these two lines would swap what a stored index selects. Unlike the other
            // texts on this page, these are literals rather than values from Language.
            showEchoMessage.Items.Add("When sent");
            showEchoMessage.Items.Add("When echoed");
            disconnectSaslError.Text = Language.DisconnectOnSaslError;
            useSts.Text = Language.UseSTSWhenAvailable;
            useServerTime.Text = Language.UseServerTime;
        }

        internal CustomCheckBox UseEchoMessage => useEchoMessage;
        internal CustomComboBox ShowEchoMessage => showEchoMessage;
        internal CustomCheckBox DisconnectSaslError => disconnectSaslError;
        internal CustomCheckBox UseSts => useSts;
        internal CustomCheckBox UseServerTime => useServerTime;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo is a DropDownList, so only the two listed items can be chosen and nothing can
        /// be typed. Its SelectedIndex stays -1 until something sets it.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel1 = new TableLayoutPanel();
            useEchoMessage = new CustomCheckBox();
            showEchoMessage = new CustomComboBox();
            disconnectSaslError = new CustomCheckBox();
            useSts = new CustomCheckBox();
            useServerTime = new CustomCheckBox();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();

            tableLayoutPanel1.AutoSize = true;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.Controls.Add(useEchoMessage, 0, 0);
            tableLayoutPanel1.SetColumnSpan(useEchoMessage, 2);
            tableLayoutPanel1.Controls.Add(showEchoMessage, 0, 1);
            tableLayoutPanel1.SetColumnSpan(showEchoMessage, 2);
            tableLayoutPanel1.Controls.Add(disconnectSaslError, 0, 2);
            tableLayoutPanel1.SetColumnSpan(disconnectSaslError, 2);
            tableLayoutPanel1.Controls.Add(useSts, 0, 3);
            tableLayoutPanel1.SetColumnSpan(useSts, 2);
            tableLayoutPanel1.Controls.Add(useServerTime, 0, 4);
            tableLayoutPanel1.SetColumnSpan(useServerTime, 2);
            tableLayoutPanel1.Location = new Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.TabIndex = 0;

            useEchoMessage.AutoSize = true;
            useEchoMessage.Name = "useEchoMessage";
            useEchoMessage.TabIndex = 0;
            useEchoMessage.UseVisualStyleBackColor = true;

            showEchoMessage.DropDownStyle = ComboBoxStyle.DropDownList;
            showEchoMessage.FormattingEnabled = true;
            showEchoMessage.Size = new Size(220, 21);
            showEchoMessage.Name = "showEchoMessage";
            showEchoMessage.TabIndex = 1;

            disconnectSaslError.AutoSize = true;
            disconnectSaslError.Name = "disconnectSaslError";
            disconnectSaslError.TabIndex = 2;
            disconnectSaslError.UseVisualStyleBackColor = true;

            useSts.AutoSize = true;
            useSts.Name = "useSts";
            useSts.TabIndex = 3;
            useSts.UseVisualStyleBackColor = true;

            useServerTime.AutoSize = true;
            useServerTime.Name = "useServerTime";
            useServerTime.TabIndex = 4;
            useServerTime.UseVisualStyleBackColor = true;

            Controls.Add(tableLayoutPanel1);
            Name = "ServerIrcv3Tab";
            Size = new Size(420, 300);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
