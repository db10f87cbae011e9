/*
 * Flashes one of three Grbl hex images onto an ATmega328P board through avrdude from a Windows
 * Forms window. On load it creates the Avrdude wrapper, subscribes to its process-end event, calls
 * load, and fills the port combo box by querying WMI for CH340 devices; the refresh button repeats
 * that query. Each upload button reads the chosen port, probes it by opening and closing it,
 * checks that its hex file exists, then launches avrdude with its output sent to the console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Windows.Forms;

namespace avrdudess
{
	public class Form2 : Form
	{
		public Form2(string[] args)
		{
			this.InitializeComponent();
			// InitializeComponent must run first so that rtxtConsole exists before it is passed to
			// Util.consoleSet.
			Util.consoleSet(this.rtxtConsole);
		}

		private void Form2_Load(object sender, EventArgs e)
		{
			// The avrdude field is only assigned here, so the upload handlers depend on Load
			// having run before any click.
			this.avrdude = new Avrdude();
			this.avrdude.OnProcessEnd += this.avrdude_OnProcessEnd;
			this.avrdude.load();
            GetSerialList(comboBox1);
		}

		private void avrdude_OnProcessEnd(object sender, EventArgs e)
		{
		}

        private void button_refresh_Click(object sender, EventArgs e)
        {
            GetSerialList(comboBox1);
        }

        private void button_08c_Click(object sender, EventArgs e)
        {
            string port = comboBox1.Text;
            string hexfile = "grbl-0.8c-for-braladex.hex";
            // With port "COM5" this gives -c arduino -p m328p -P COM5 -b 57600 -U
            // flash:w:"grbl-0.8c-for-braladex.hex":a, where the quotes keep the file name as one
            // argument and ":a" asks avrdude to detect the file format.
            string args= "-c arduino -p m328p -P " + port + " -b 57600 -U flash:w:\"" + hexfile + "\":a ";

            //check port
            SerialPort sp = new SerialPort();
            // Opening the port is only a probe. An empty or invalid name, or a port held by
            // another program, throws here, and the upload stops with a message.
            try
            {
                sp.PortName = port;
                sp.Open();
            }
            catch
            {
                MessageBox.Show("please make sure right port is selected and quit other braladex software.", "try open port failed");
                return;
            }
            // The probe is closed at once so that avrdude can open the same port itself.
            sp.Close();

            //check hex File
			if (!System.IO.File.Exists(hexfile))
			{
				// The hex file name is relative, so it is looked up in the process's current
				// working directory.
				MessageBox.Show("file not exists.");
				return;
			}
          
            //start upgrade
            avrdude.launch(args, Executable.OutputTo.Console);
        }

        private void button_09j_Click(object sender, EventArgs e)
        {
            string port = comboBox1.Text;
            // These are the same steps as the 0.8c handler, with only the hex file name changed.
            string hexfile = "grbl-0.9j-for-braladex.hex";
            string args = "-c arduino -p m328p -P " + port + " -b 57600 -U flash:w:\"" + hexfile + "\":a ";

            //check port
            SerialPort sp = new SerialPort();
            try
            {
                sp.PortName = port;
                sp.Open();
            }
            catch
            {
                MessageBox.Show("please make sure right port is selected and quit other braladex software.", "try open port failed");
                return;
            }
            sp.Close();

            //check hex File
			if (!System.IO.File.Exists(hexfile))
			{
				MessageBox.Show("file not exists.");
				return;
			}
          
            //start upgrade
            avrdude.launch(args, Executable.OutputTo.Console);
        }

        private void button_11f_Click(object sender, EventArgs e)
        {
            string port = comboBox1.Text;
            // These are the same steps as the 0.8c handler, with only the hex file name changed.
            string hexfile = "grbl-1.1f-for-braladex.hex";
            string args = "-c arduino -p m328p -P " + port + " -b 57600 -U flash:w:\"" + hexfile + "\":a ";

            //check port
            SerialPort sp = new SerialPort();
            try
            {
                sp.PortName = port;
                sp.Open();
            }
            catch
            {
                MessageBox.Show("please make sure right port is selected and quit other braladex software.", "try open port failed");
                return;
            }
            sp.Close();

            //check hex File
			if (!System.IO.File.Exists(hexfile))
			{
				MessageBox.Show("file not exists.");
				return;
			}
          
            //start upgrade
            avrdude.launch(args, Executable.OutputTo.Console);
        }

        /// <summary>
        /// find comPort by scanning device, for CH340
        /// </summary>
        /// <param name="comboBox"></param>
        public static void GetSerialList(ComboBox comboBox)
        {
            List<string> listStr = new List<string>();
            // Only Plug and Play entities whose Name contains CH340 match, so ports on other
            // USB-serial chips are never listed.
            using (ManagementObjectSearcher search = new ManagementObjectSearcher("select * from Win32_PnPEntity where Name like '%CH340%'"))
            {
                foreach (ManagementBaseObject soft in search.Get())//get the name from manageobject to Arraylist
                {
                    if (soft.Properties["Name"].Value != null)
                    {
                        string strDeviceCaption = soft.Properties["Name"].Value.ToString();
                        listStr.Add(strDeviceCaption);
                    }
                }
            }

            // The list is rebuilt on every call, so a refresh drops ports that have disappeared.
            comboBox.Items.Clear();
            foreach (var item in listStr)
            {
                // Takes the text from "COM" onward and drops ")", e.g. "USB-SERIAL CH340 (COM5)"
                // gives "COM5". A name with no "COM" has no port and is skipped.
                if (item.IndexOf("COM") < 0) continue;
                string comPort = item.Substring(item.IndexOf("COM")).Replace(")", "");
                comboBox.Items.Add(comPort);
            }

            //select first item
            if (comboBox.Items.Count > 0)
            {
                // If no CH340 port is found, the box stays empty. An upload then sends an empty
                // port name to the probe, which fails there.
                comboBox.SelectedIndex = 0;
            }
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and places the controls and wires the refresh button, the three upload buttons
		/// and Load to their handlers. The texts of label3 and label4 come from the form's resource
		/// file.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Form2));
			this.rtxtConsole = new RichTextBox();
			this.button1 = new Button();
			this.button_08c = new Button();
			this.button_11f = new Button();
			this.button_09j = new Button();
			this.label1 = new Label();
			this.comboBox1 = new ComboBox();
			this.button_refresh = new Button();
			this.label2 = new Label();
			this.label3 = new Label();
			this.label4 = new Label();
			this.label5 = new Label();
			this.label6 = new Label();
			this.label7 = new Label();
			this.label8 = new Label();
			base.SuspendLayout();
			this.rtxtConsole.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top);
			this.rtxtConsole.BackColor = Color.Black;
			this.rtxtConsole.Font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.rtxtConsole.ForeColor = Color.White;
			this.rtxtConsole.Location = new Point(19, 375);
			this.rtxtConsole.Margin = new Padding(3, 4, 3, 4);
			this.rtxtConsole.Name = "rtxtConsole";
			this.rtxtConsole.ReadOnly = true;
			this.rtxtConsole.ScrollBars = RichTextBoxScrollBars.ForcedVertical;
			this.rtxtConsole.Size = new Size(945, 286);
			this.rtxtConsole.TabIndex = 38;
			this.rtxtConsole.Text = "";
			this.rtxtConsole.WordWrap = false;
			this.button1.Location = new Point(328, -142);
			this.button1.Margin = new Padding(3, 4, 3, 4);
			this.button1.Name = "button1";
			this.button1.Size = new Size(251, 66);
			this.button1.TabIndex = 39;
			this.button1.Text = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button_08c.Location = new Point(12, 67);
			this.button_08c.Margin = new Padding(3, 4, 3, 4);
			this.button_08c.Name = "button_08c";
			this.button_08c.Size = new Size(260, 100);
			this.button_08c.TabIndex = 40;
			this.button_08c.Text = "upload-0.8c";
			this.button_08c.UseVisualStyleBackColor = true;
			this.button_08c.Click += this.button_08c_Click;
			this.button_11f.Location = new Point(659, 67);
			this.button_11f.Margin = new Padding(3, 4, 3, 4);
			this.button_11f.Name = "button_11f";
			this.button_11f.Size = new Size(260, 100);
			this.button_11f.TabIndex = 41;
			this.button_11f.Text = "upload-1.1f";
			this.button_11f.UseVisualStyleBackColor = true;
			this.button_11f.Click += this.button_11f_Click;
			this.button_09j.Location = new Point(337, 67);
			this.button_09j.Margin = new Padding(3, 4, 3, 4);
			this.button_09j.Name = "button_09j";
			this.button_09j.Size = new Size(260, 100);
			this.button_09j.TabIndex = 42;
			this.button_09j.Text = "upload-0.9j";
			this.button_09j.UseVisualStyleBackColor = true;
			this.button_09j.Click += this.button_09j_Click;
			this.label1.AutoSize = true;
			this.label1.Location = new Point(16, 20);
			this.label1.Name = "label1";
			this.label1.Size = new Size(32, 15);
			this.label1.TabIndex = 43;
			this.label1.Text = "Port:";
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new Point(54, 17);
			this.comboBox1.Margin = new Padding(3, 4, 3, 4);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new Size(110, 23);
			this.comboBox1.TabIndex = 44;
			this.button_refresh.Location = new Point(170, 17);
			this.button_refresh.Margin = new Padding(3, 4, 3, 4);
			this.button_refresh.Name = "button_refresh";
			this.button_refresh.Size = new Size(102, 23);
			this.button_refresh.TabIndex = 45;
			this.button_refresh.Text = "refresh";
			this.button_refresh.UseVisualStyleBackColor = true;
			this.button_refresh.Click += this.button_refresh_Click;
			this.label2.Location = new Point(16, 182);
			this.label2.Name = "label2";
			this.label2.Size = new Size(316, 89);
			this.label2.TabIndex = 47;
			this.label2.Text = "what did i do to grbl-0.8c-original?\r\n1. change xyz stepPerMm 250.0 to 40.0.\r\n2. change xyz acceleration 10.0*60*60 to 100.0*60*60.\r\n3. change DIRECTION_INVERT_MASK 0 to 1 (invert-x).";
			this.label3.Location = new Point(656, 182);
			this.label3.Name = "label3";
			this.label3.Size = new Size(316, 89);
			this.label3.TabIndex = 48;
            this.label3.Text = resources.GetString("label3.Text");
			this.label4.Location = new Point(334, 182);
			this.label4.Name = "label4";
			this.label4.Size = new Size(316, 89);
			this.label4.TabIndex = 49;
            this.label4.Text = resources.GetString("label4.Text");
			this.label5.AutoSize = true;
			this.label5.Location = new Point(570, 25);
			this.label5.Name = "label5";
			this.label5.Size = new Size(340, 15);
			this.label5.TabIndex = 50;
			this.label5.Text = "any problem and suggestion e-mail to service@engraver-support.example";
			this.label6.Location = new Point(16, 271);
			this.label6.Name = "label6";
			this.label6.Size = new Size(229, 68);
			this.label6.TabIndex = 51;
            this.label6.Text = "Please note:\r\n1. Baud Rate : 9600 after upload.\r\n2. Braladex default firmware.";
			this.label7.Location = new Point(334, 271);
			this.label7.Name = "label7";
			this.label7.Size = new Size(297, 68);
			this.label7.TabIndex = 52;
            this.label7.Text = "Please note:\r\n1. Baud Rate : 115200 after upload.\r\n2. Not compatible with Grbl Controller 3.6.1.";
			this.label8.Location = new Point(656, 271);
			this.label8.Name = "label8";
			this.label8.Size = new Size(253, 68);
			this.label8.TabIndex = 53;
            this.label8.Text = "Please note:\r\n1. Baud Rate : 11520 after upload.\r\n2. Not compatible with Grbl Controller 3.6.1.";
			this.AutoScaleMode = AutoScaleMode.None;
			base.ClientSize = new Size(976, 683);
			base.Controls.Add(this.label8);
			base.Controls.Add(this.label7);
			base.Controls.Add(this.label6);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.button_refresh);
			base.Controls.Add(this.comboBox1);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.button_09j);
			base.Controls.Add(this.button_11f);
			base.Controls.Add(this.button_08c);
			base.Controls.Add(this.rtxtConsole);
			base.Controls.Add(this.button1);
			this.Font = new Font("Arial", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
			base.Margin = new Padding(3, 4, 3, 4);
			base.Name = "Form2";
			this.Text = "BRALADEX-grbl-uploder-v1.0";
			base.Load += this.Form2_Load;
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// This is the single wrapper shared by all three upload handlers.
		/// </summary>
		private Avrdude avrdude;

		private IContainer components;

		private RichTextBox rtxtConsole;

		private Button button1;

		private Button button_08c;

		private Button button_11f;

		private Button button_09j;

		private Label label1;

		/// <summary>
		/// Its Text is passed straight to avrdude's -P option. With the default drop-down style,
		/// the Text can also be typed by hand.
		/// </summary>
		private ComboBox comboBox1;

		private Button button_refresh;

		private Label label2;

		private Label label3;

		private Label label4;

		private Label label5;

		private Label label6;

		private Label label7;

		private Label label8;
	}
}
