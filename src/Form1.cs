/*
 * A Windows Forms tool that signs in to the Microsoft.ContentManagement.Publishing API and lets
 * the user list, search, export and bulk-edit channels, postings and template galleries. At load
 * it reads credentials from config.xml and authenticates the shared static context, which every
 * handler then uses; reloading channels replaces that context and closing the form disposes it.
 * Listing commands clear the list view, rebuild its columns and fill it by walking the channel or
 * gallery tree recursively. Context-menu commands take the channel path from the selected row's
 * second column, look the channel up and create, delete or reorder items beneath it, committing
 * through CommitAll; the list can also be copied into a new Excel worksheet.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using Microsoft.ContentManagement.Publishing;
using Excel = Microsoft.Office.Interop.Excel;

namespace CMSTool
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Shared publishing context for the whole form. Form1_Load creates and authenticates it,
		/// menuItem8_Click disposes it and authenticates a new one, and Form1_Closed disposes it,
		/// so every handler works against whichever instance is current.
		/// </summary>
		public static Microsoft.ContentManagement.Publishing.CmsApplicationContext cmsApplicationContext;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem mPrint;
		private System.Windows.Forms.MenuItem mExit;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.MenuItem menuItem11;
		private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItem13;
		private System.Windows.Forms.MenuItem menuItem14;
		private System.Windows.Forms.MenuItem menuItem15;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private System.Windows.Forms.MenuItem menuItem16;
		private System.Windows.Forms.MenuItem menuItem17;
		private System.Windows.Forms.MenuItem menuItem18;
		private System.Windows.Forms.MenuItem menuItem19;
		private System.ComponentModel.Container components = null;

		private string _channels = "";
		/// <summary>
		/// Credentials read from config.xml in Form1_Load and kept so that menuItem8_Click can
		/// authenticate a fresh context later; they stay empty when the file is missing.
		/// </summary>
		private string UserName = "";
		private string Password = "";

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit dispose, not when called from a
			// finalizer.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer setup: a full-size detail list view with five starting columns and a context
		/// menu of six channel commands, a File/Tools/About main menu, and a two-panel status bar.
		/// Three Tools items start disabled, so their handlers run only if something enables them.
		/// </summary>
		private void InitializeComponent()
		{
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem18 = new System.Windows.Forms.MenuItem();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mPrint = new System.Windows.Forms.MenuItem();
			this.mExit = new System.Windows.Forms.MenuItem();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.menuItem19 = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader6,
																						this.columnHeader4,
																						this.columnHeader2,
																						this.columnHeader5,
																						this.columnHeader3});
			this.listView1.ContextMenu = this.contextMenu1;
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.LabelWrap = false;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(720, 421);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Type";
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Channel Path";
			this.columnHeader4.Width = 100;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Channel DisplayName";
			this.columnHeader2.Width = 158;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Default Template Gallery";
			this.columnHeader5.Width = 100;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Creation Date";
			this.columnHeader3.Width = 150;
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItem1,
																						 this.menuItem12,
																						 this.menuItem15,
																						 this.menuItem13,
																						 this.menuItem14,
																						 this.menuItem18});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.Text = "&Create Posting";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 1;
			this.menuItem12.Text = "Create 25 &Postings";
			this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click_1);
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 2;
			this.menuItem15.Text = "Create Postings Recursive";
			this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 3;
			this.menuItem13.Text = "Delete Postings";
			this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 4;
			this.menuItem14.Text = "Delete Postings Recursive";
			this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
			// 
			// menuItem18
			// 
			this.menuItem18.Index = 5;
			this.menuItem18.Text = "Sort Channels Recursive";
			this.menuItem18.Click += new System.EventHandler(this.menuItem18_Click);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem3,
																					  this.menuItem6,
																					  this.menuItem19});
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 0;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem10,
																					  this.menuItem4,
																					  this.menuItem5});
			this.menuItem3.Text = "&File";
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 0;
			this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem8,
																					   this.menuItem9});
			this.menuItem10.Text = "&Process";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 0;
			this.menuItem8.Text = "&Channels";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.Text = "Template &Gallery";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 1;
			this.menuItem4.Text = "&Export";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 2;
			this.menuItem5.Text = "E&xit";
			this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 1;
			this.menuItem6.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem7,
																					  this.menuItem11,
																					  this.menuItem17,
																					  this.menuItem16});
			this.menuItem6.Text = "&Tools";
			// 
			// menuItem7
			// 
			this.menuItem7.Enabled = false;
			this.menuItem7.Index = 0;
			this.menuItem7.Text = "&Generate Def. Temp. Gall";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 1;
			this.menuItem11.Text = "&Search";
			this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
			// 
			// menuItem17
			// 
			this.menuItem17.Enabled = false;
			this.menuItem17.Index = 2;
			this.menuItem17.Text = "Update &Customproperties";
			this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Enabled = false;
			this.menuItem16.Index = 3;
			this.menuItem16.Text = "Sort &All Channels";
			this.menuItem16.Click += new System.EventHandler(this.menuItem16_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = -1;
			this.menuItem2.Text = "";
			// 
			// mPrint
			// 
			this.mPrint.Index = -1;
			this.mPrint.Text = "Print";
			// 
			// mExit
			// 
			this.mExit.Index = -1;
			this.mExit.Text = "Exit";
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 399);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1,
																						  this.statusBarPanel2});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(720, 22);
			this.statusBar1.TabIndex = 1;
			this.statusBar1.Text = "statusBar1";
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.Text = "CMS Tool";
			this.statusBarPanel1.Width = 250;
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel2.ToolTipText = "Explaination";
			this.statusBarPanel2.Width = 454;
			// 
			// menuItem19
			// 
			this.menuItem19.Index = 2;
			this.menuItem19.Text = "About";
			this.menuItem19.Click += new System.EventHandler(this.menuItem19_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(720, 421);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.listView1);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "CMS Tool 2005";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Closed += new System.EventHandler(this.Form1_Closed);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Runs the message loop on this STA thread until the main form closes.
			Application.Run(new Form1());
		}

		/// <summary>
		/// Adds one row per descendant channel of the given channel, depth-first, and does not list
		/// the channel passed in. Each channel row is followed by its custom property rows, then
		/// its posting rows, then the rows of its sub-channels, so the list reads as an indented
		/// tree flattened in order.
		/// </summary>
		public void BuildChannels(Microsoft.ContentManagement.Publishing.Channel channel) 
		{
			foreach (Channel chan in channel.Channels)
			{
				ListViewItem liChannel=null;
				ListViewItem liCustomProperty=null;
				ListViewItem liPosting=null;
				string templateGalleryPath = "";
				// Channels without a default gallery get an empty cell rather than a null
				// reference.
				if (chan.DefaultTemplateGallery != null)
				{
					templateGalleryPath = chan.DefaultTemplateGallery.Path;
				}

				// Five cells matching the columns menuItem8_Click builds: type, path, display
				// name, gallery path, default posting name. Column 0 holds "Channel", which the
				// context-menu handlers test before acting on a row.
				liChannel = new ListViewItem(new string[]{"Channel",chan.Path, chan.DisplayName, templateGalleryPath, chan.DefaultPostingName},0);
				// Channels whose parent's display name matches this literal, compared in lower
				// case, get a gray background.
				if (chan.Parent.DisplayName.ToLower() == "seltevel")
				{
					liChannel.BackColor = System.Drawing.Color.LightGray;
				}
				listView1.Items.Add(liChannel);
                
				//custom properties
				foreach (CustomProperty cmsProp in chan.CustomProperties)
				{
					// Custom property rows reuse the columns: the name goes in the third cell and
					// the value in the fourth.
					liCustomProperty = new ListViewItem(new string[]{"Custom Property",chan.Path, cmsProp.Name,cmsProp.Value, ""},0);
					liCustomProperty.ForeColor = System.Drawing.Color.Blue;
					listView1.Items.Add(liCustomProperty);
				}

				//postings
				foreach (Posting post in chan.Postings)
				{
					// Posting rows show the template path in the last cell, or an empty string
					// when the posting has no template.
					liPosting = new ListViewItem(new string[]{"Posting",chan.Path, post.Name,post.DisplayName, post.Template == null ? "" : post.Template.Path },0);
                    liPosting.ForeColor = System.Drawing.Color.Green;
					listView1.Items.Add(liPosting);
				}

				//sub channels
				if (chan.Channels != null)
				{
					// An empty child collection just yields no iterations, so the recursion ends
					// at leaf channels.
					BuildChannels(chan);
				}

			}
		}

		/// <summary>
		/// Authentication runs even when config.xml is missing; after the warning it proceeds with
		/// the empty default credentials.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			cmsApplicationContext = new CmsApplicationContext();
			XmlDocument xmlDoc = new XmlDocument();
			if (File.Exists(Application.StartupPath + "\\config.xml"))
			{
				xmlDoc.Load(Application.StartupPath + "\\config.xml");
				this.Cursor = Cursors.WaitCursor;
				// Takes the first Username and Password elements found anywhere in the document.
				UserName = xmlDoc.SelectSingleNode("//Username").InnerText;
				Password = xmlDoc.SelectSingleNode("//Password").InnerText;

				this.Cursor = Cursors.Arrow;
			}
			else
			{
				MessageBox.Show("XML config file doesn't exist",
					this.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}

			cmsApplicationContext.AuthenticateAsUser(UserName, Password, PublishingMode.Update);

		}

		private void Form1_Closed(object sender, System.EventArgs e)
		{
			cmsApplicationContext.Dispose();
		}

		/// <summary>
		/// Export runs only when the list has rows; otherwise a message box is shown.
		/// </summary>
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			if(listView1.Items.Count > 0)
			{
				statusBar1.Panels[0].Text = "Exporting current Listview to Excel...";
				Export();
				statusBar1.Panels[0].Text = "CMS Tool";
			}
			else
			{
				MessageBox.Show("Er zijn geen items");				
			}	
		}

		/// <summary>
		/// Copies whatever the list view currently shows into a new workbook through Excel interop.
		/// Header texts go in row 1 and each list item in the next row, with Excel's 1-based cells
		/// mapped from the 0-based columns and sub-items: three items fill rows 2, 3 and 4. Any
		/// exception is reported as Excel not being installed.
		/// </summary>
		private void Export()
		{
			this.Cursor = Cursors.WaitCursor; 
			try 
			{
				Excel.Application excel = new Excel.Application();
				Excel._Workbook wb = excel.Workbooks.Add(Type.Missing);
				Excel._Worksheet ws = (Excel._Worksheet)wb.ActiveSheet;

				for (int dc = 1; dc <= this.listView1.Columns.Count; dc++)
					ws.Cells[1, dc] = this.listView1.Columns[dc - 1].Text;

				int row = 2;

				foreach (ListViewItem currentRow in this.listView1.Items)
				{
					for (int dc = 1; dc <= currentRow.SubItems.Count; dc++)					
						ws.Cells[row, dc] = currentRow.SubItems[dc - 1].Text;
					row++;
				}
  
				this.Cursor = Cursors.Arrow; 
				// Excel is shown only after every cell is written, leaving the workbook open for
				// the user.
				excel.Visible = true;
			}
			catch(System.Exception)
			{
				MessageBox.Show("Excel 2000 or higher is not installed",
					Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Starts from each top-level channel and commits once after the whole tree has been
		/// walked. The designer disables this menu item.
		/// </summary>
		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			foreach (Channel chan in cmsApplicationContext.RootChannel.Channels)
			{
				EditChannel(cmsApplicationContext,chan);
			}	
			cmsApplicationContext.CommitAll();
		}

		/// <summary>
		/// For every descendant of the given channel, not the channel itself, looks for a user
		/// template gallery with the same name as the channel and may set it as the channel's
		/// default gallery.
		/// </summary>
		private void EditChannel(CmsApplicationContext CmsContext, Channel objParentChannel)
		{

			string sPath = string.Empty;
			
			foreach (Channel objChannel in objParentChannel.Channels)
			{
				// The gallery search is repeated for each child channel.
				TemplateGalleryCollection objTemplateGalleryCollectionTemplates = CmsContext.Searches.UserTemplateGalleries();
				try
				{
					// Any exception in this block, for example from the name lookup or from
					// Substring on a path shorter than nine characters, is written to the console
					// and the walk continues with the sub-channels.
					TemplateGallery objTemplateGalleryTopNavigation = objTemplateGalleryCollectionTemplates[objChannel.Name];
					// Drops the first nine characters of the channel path before comparing.
					sPath = objChannel.Path.Substring(9);
					// The gallery is assigned only when its path does not begin with that trimmed
					// channel path; IndexOf returns 0 only for a match at the start.
					if (objTemplateGalleryTopNavigation.Path.IndexOf(sPath) != 0) 
					{
						objChannel.DefaultTemplateGallery = objTemplateGalleryTopNavigation;
					}
				}
				catch (Exception exc)
				{
					Console.Write(exc.Message);
				}

				if (objChannel.Channels.Count > 0)
				{
					EditChannel(CmsContext, objChannel);	
				}

			}
		}

		/// <summary>
		/// Clear also removes the columns, which is why the five channel columns are built again
		/// here before the list is refilled.
		/// </summary>
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			statusBar1.Panels[0].Text = "Processing Channels...";
			listView1.Clear();
			listView1.Items.Clear();
			ColumnHeader type = new ColumnHeader();
			type.Text = "Type";
			type.Width = 100;
			listView1.Columns.Add(type);
			ColumnHeader path = new ColumnHeader();
			path.Text = "Channel Path";
			path.Width = 200;
			listView1.Columns.Add(path);
			ColumnHeader name = new ColumnHeader();
			name.Text = "Name";
			name.Width = 100;
			listView1.Columns.Add(name);
			ColumnHeader template = new ColumnHeader();
			template.Text = "Default Template Gallery";
			template.Width = 200;
			listView1.Columns.Add(template);
			ColumnHeader postName = new ColumnHeader();
			postName.Text = "Default Posting name(1st page)";
			postName.Width = 200;
			listView1.Columns.Add(postName);

			this.Cursor = Cursors.WaitCursor;
			// The old context is disposed and a new one authenticated with the stored credentials
			// before listing, and this new context then becomes the shared one for every later
			// command.
			cmsApplicationContext.Dispose();
			cmsApplicationContext = new CmsApplicationContext();
			cmsApplicationContext.AuthenticateAsUser(UserName, Password, PublishingMode.Update);
			
			BuildChannels(cmsApplicationContext.RootChannel);
			this.Cursor = Cursors.Arrow;
			statusBar1.Panels[0].Text = "CMS Tool";
		}

		/// <summary>
		/// Same pattern as the channel listing, but with seven columns that match the cells
		/// BuildTemplateGalleries writes, and it keeps the current context.
		/// </summary>
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			statusBar1.Panels[0].Text = "Processing Template Galleries...";
			listView1.Clear();
			listView1.Items.Clear();
			ColumnHeader type = new ColumnHeader();
			type.Text = "Type";
			type.Width = 100;
			listView1.Columns.Add(type);
			ColumnHeader path = new ColumnHeader();
			path.Text = "Name";
			path.Width = 100;
			listView1.Columns.Add(path);
			ColumnHeader name = new ColumnHeader();
			name.Text = "Path";
			name.Width = 200;
			listView1.Columns.Add(name);
			ColumnHeader sourcefile = new ColumnHeader();
			sourcefile.Text = "Source File";
			sourcefile.Width = 100;
			listView1.Columns.Add(sourcefile);
			ColumnHeader state = new ColumnHeader();
			state.Text = "State";
			state.Width = 100;
			listView1.Columns.Add(state);
			ColumnHeader connected= new ColumnHeader();
			connected.Text = "Connected Template";
			connected.Width = 100;
			listView1.Columns.Add(connected);
			ColumnHeader date= new ColumnHeader();
			date.Text = "Date";
			listView1.Columns.Add(date);

			this.Cursor = Cursors.WaitCursor;
			BuildTemplateGalleries(cmsApplicationContext.RootTemplateGallery);
			this.Cursor = Cursors.Arrow;
			statusBar1.Panels[0].Text = "CMS Tool";
		}

		/// <summary>
		/// Lists every descendant gallery of the given gallery depth-first, each followed by its
		/// templates and then its sub-galleries. Gallery rows leave source, state and connection
		/// cells empty, and templates whose parent's lower-cased name matches the literal here get
		/// a gray background.
		/// </summary>
		public void BuildTemplateGalleries(Microsoft.ContentManagement.Publishing.TemplateGallery tempGal) 
		{
			foreach (TemplateGallery tg in tempGal.TemplateGalleries)
			{
				ListViewItem liTemplateGalleries=null;
				ListViewItem liTemplates=null;
				liTemplateGalleries = new ListViewItem(new string[]{"Template Gallery",tg.Name, tg.Path, "", "","",tg.CreatedDate.ToString()},0);
				if (tg.Parent.Name.ToLower() == "corporate")
				{
					liTemplateGalleries.BackColor = System.Drawing.Color.LightGray;
				}
				listView1.Items.Add(liTemplateGalleries);
                
				//templates
				foreach (Template template in tg.Templates)
				{
					// Cells follow the columns: name, path, source file, state, connected flag and
					// creation date, with enums and booleans shown via ToString.
					liTemplates = new ListViewItem(new string[]{"Template",template.Name,template.Path,template.SourceFile,template.State.ToString(), template.IsConnected.ToString(),template.CreatedDate.ToString()},0);
					liTemplates.ForeColor = System.Drawing.Color.Blue;
					listView1.Items.Add(liTemplates);
				}

				//sub galleries
				if (tg.TemplateGalleries != null)
				{
					BuildTemplateGalleries(tg);
				}
			}
		}
       
		/// <summary>
		/// Asks for a template name, with blank input rejected by inputBox_Validating. On OK it
		/// rebuilds four columns and lists every posting in the tree, the root channel included,
		/// that uses that template.
		/// </summary>
		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			InputBoxSample.InputBoxResult result = InputBoxSample.InputBox.Show("Template Name:","Enter the template name to search for", "", new InputBoxSample.InputBoxValidatingHandler(inputBox_Validating));
			if(result.OK) 
			{			
				statusBar1.Panels[0].Text = "Searching ...";
				listView1.Clear();
				listView1.Items.Clear();
				ColumnHeader type = new ColumnHeader();
				type.Text = "Posting Name";
				type.Width = 100;
				listView1.Columns.Add(type);
				ColumnHeader path = new ColumnHeader();
				path.Text = "Path";
				path.Width = 100;
				listView1.Columns.Add(path);
				ColumnHeader name = new ColumnHeader();
				name.Text = "Template path";
				name.Width = 300;
				listView1.Columns.Add(name);
				ColumnHeader template = new ColumnHeader();
				template.Text = "Template";
				template.Width = 300;
				listView1.Columns.Add(template);

				Channel ch = cmsApplicationContext.RootChannel;
				SearchCmsChannel(ch,result.Text);
				statusBar1.Panels[0].Text = "CMS Tool";
			}
		}

		/// <summary>
		/// Depth-first search: a channel's own postings are checked before its sub-channels. The
		/// match is a whole-name comparison after lower-casing both sides, so "Article" matches
		/// "article" but not "articles".
		/// </summary>
		private void SearchCmsChannel(Channel searchChannel, string searchValue) 
		{
			foreach (Posting posting in searchChannel.Postings)
			{

				if (posting.Template != null && posting.Template.Name.ToLower() == searchValue.ToLower()) 
				{
					string[] strValue = { posting.Name, posting.Path, posting.Template.Path,posting.Template.Name};
					ListViewItem lvItem = new ListViewItem(strValue, 0);
					listView1.Items.Add(lvItem);					
				}
			}

			foreach(Channel channel in searchChannel.Channels)
			{
				SearchCmsChannel(channel, searchValue);
			}
		}

		private void inputBox_Validating(object sender, InputBoxSample.InputBoxValidatingArgs e)
		{

			// Whitespace-only input counts as empty, so it is rejected too.
			if (e.Text.Trim().Length == 0)
			{
				e.Cancel = true;
				e.Message = "Required";
			}
		}

		/// <summary>
		/// Calls CreatePosting in base mode (j = 0) on each descendant channel, not on the channel
		/// passed in.
		/// </summary>
		public void LoopChannels(Microsoft.ContentManagement.Publishing.Channel channel) 
		{
			foreach (Channel chan in channel.Channels)
			{
				CreatePosting(chan,0);
				if (chan.Channels != null)
				{
					LoopChannels(chan);
				}
			}
		}

        /// <summary>
        /// With j = 0 it creates one posting from each template in the channel's default gallery
        /// whose name does not contain "add" in any case. With any other j it uses only templates
        /// whose name does contain it, removes the first such three-character run and appends a
        /// space and j: "NewsAddItem" with j = 3 becomes "NewsItem 3". Each new posting is
        /// submitted, and a failure on one template is silently skipped.
        /// </summary>
        private void CreatePosting(Microsoft.ContentManagement.Publishing.Channel parentChannel, int j)
        {
            TemplateGallery tempGal = parentChannel.DefaultTemplateGallery;
            Posting parentPosting = null;
            if (tempGal != null)
            {
                if (tempGal.Templates.Count > 0)
                {
                    foreach (Template template in tempGal.Templates)
                    {
                        try
                        {
                            parentPosting = null;
                            if (j != 0)
                            {
                                if (template.Name.ToLower().IndexOf("add") >= 0)
                                {
                                    parentPosting = parentChannel.CreatePosting(template);
                                    // The index comes from the lower-cased name but is applied to
                                    // the original; lower-casing keeps the length the same here,
                                    // so the positions match.
                                    parentPosting.Name = template.Name.Remove(template.Name.ToLower().IndexOf("add"), 3) + " " + j.ToString();
                                }
                            }
                            else
                            {
                                if (template.Name.ToLower().IndexOf("add") < 0)
                                {
                                    parentPosting = parentChannel.CreatePosting(template);
                                }
                            }
                            if (parentPosting != null)
                            {
                                parentPosting.Submit();
                            }
                        }
                        catch
                        {
                        }
                    }

                }
                else
                {
                    // An existing gallery with no templates and a missing gallery both produce the
                    // same warning.
                    MessageBox.Show("No Template Assigned for channel: " + parentChannel.Name, Form.ActiveForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                MessageBox.Show("No Template Assigned for channel: " + parentChannel.Name, Form.ActiveForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Commits even when no posting was created or a warning was shown.
            cmsApplicationContext.CommitAll();
        }

		/// <summary>
		/// Deletes every posting of this one channel that reports CanDelete, ignores any delete
		/// error, and then commits once.
		/// </summary>
		private void DeletePosting(Channel parentChannel)
		{

			foreach (Posting postin in parentChannel.Postings)
			{
				try
				{
					if (postin.CanDelete) postin.Delete();
				}
				catch(Exception) 
				{
				}
			}
			cmsApplicationContext.CommitAll();
		}

		/// <summary>
		/// Runs DeletePosting on each descendant channel; the channel passed in keeps its postings,
		/// which is why menuItem14_Click deletes those first.
		/// </summary>
		public void DeletePostings(Microsoft.ContentManagement.Publishing.Channel channel) 
		{
			foreach (Channel chan in channel.Channels) 
			{
				DeletePosting(chan);
				if (chan.Channels != null)
				{
					DeletePostings(chan);
				}
			}
		}

		/// <summary>
		/// Calls CreatePosting(chan, 0) on each descendant channel, but not on the channel passed
		/// in.
		/// </summary>
		public void CreatePostings(Microsoft.ContentManagement.Publishing.Channel channel) 
		{
			foreach (Channel chan in channel.Channels)
			{
				CreatePosting(chan,0);
				if (chan.Channels != null)
				{
					CreatePostings(chan);
				}
			}
		}

		/// <summary>
		/// Acts on the first selected row only; since the list allows a single selection, that is
		/// the selected row itself, and with nothing selected nothing happens. A non-channel row
		/// only shows a warning.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			
			ListView.SelectedIndexCollection c = this.listView1.SelectedIndices;
			foreach(int j in c)
			{
				if (listView1.Items[j].SubItems[0].Text.ToLower() == "channel")
				{
					string chan = listView1.Items[j].SubItems[1].Text;
					// The path in the row's second cell is looked up again, so the action uses the
					// current server state rather than the text in the list.
					Microsoft.ContentManagement.Publishing.Channel ch =(Channel) cmsApplicationContext.Searches.GetByPath(chan);		
					this.Cursor = Cursors.WaitCursor;
					CreatePosting(ch,0);
					this.Cursor = Cursors.Arrow;
					break;
				}
				else 
				{
					MessageBox.Show("Not a channel",
						Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);			
					break;
				}
			}

		}
        
        /// <summary>
        /// Calls CreatePosting five times with j = 1 to 5; each call creates one posting per "add"
        /// template, so a gallery with two such templates yields ten postings named with suffixes 1
        /// to 5.
        /// </summary>
        private void menuItem12_Click_1(object sender, System.EventArgs e)
        {
            ListView.SelectedIndexCollection c = this.listView1.SelectedIndices;
            this.Cursor = Cursors.WaitCursor;
            foreach (int j in c)
            {
                if (listView1.Items[j].SubItems[0].Text.ToLower() == "channel")
                {
                    string chan = listView1.Items[j].SubItems[1].Text;
                    Microsoft.ContentManagement.Publishing.Channel ch = (Channel)cmsApplicationContext.Searches.GetByPath(chan);
                    for (int i = 1; i < 6; i++)
                    {
                        CreatePosting(ch,i);
                    }
                    break;
                }
                else
                {
                    MessageBox.Show("Not a channel",
                        Form.ActiveForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                }
            }
            this.Cursor = Cursors.Arrow;
        }

		/// <summary>
		/// Deletes the postings of the selected channel only, without asking for confirmation and
		/// without touching sub-channels.
		/// </summary>
		private void menuItem13_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection c = this.listView1.SelectedIndices;
			foreach(int j in c)
			{
				if (listView1.Items[j].SubItems[0].Text.ToLower() == "channel")
				{
					string chan = listView1.Items[j].SubItems[1].Text;
					Microsoft.ContentManagement.Publishing.Channel ch =(Channel) cmsApplicationContext.Searches.GetByPath(chan);
					DeletePosting(ch);
					break;
				}
				else 
				{
					MessageBox.Show("Not a channel",
						Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);			
					break;
				}
			}
		}

		/// <summary>
		/// After a Yes confirmation it deletes the selected channel's postings and then those of
		/// every descendant; answering No leaves everything untouched.
		/// </summary>
		private void menuItem14_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection c = this.listView1.SelectedIndices;
			foreach(int j in c)
			{
				if (listView1.Items[j].SubItems[0].Text.ToLower() == "channel")
				{
					string chan = listView1.Items[j].SubItems[1].Text;
					Microsoft.ContentManagement.Publishing.Channel ch =(Channel) cmsApplicationContext.Searches.GetByPath(chan);		
					DialogResult result;
					result = MessageBox.Show("Are you sure you want to delete all postings under channel: " + ch.Path,
						Form.ActiveForm.Text,MessageBoxButtons.YesNo,MessageBoxIcon.Warning);
					if(result == DialogResult.Yes) 
					{
						this.Cursor = Cursors.WaitCursor;
						DeletePosting(ch);
						DeletePostings(ch);
						this.Cursor = Cursors.Arrow;
						break;
					}
				}
				else 
				{
					MessageBox.Show("Not a channel",
						Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);			
					break;
				}
			}
		}

		/// <summary>
		/// Creates base postings (j = 0) in every descendant of the selected channel, not in the
		/// channel itself.
		/// </summary>
		private void menuItem15_Click(object sender, System.EventArgs e)
        {
			
			ListView.SelectedIndexCollection c = this.listView1.SelectedIndices;
			this.Cursor = Cursors.WaitCursor;
			foreach(int j in c)
			{
				if (listView1.Items[j].SubItems[0].Text.ToLower() == "channel")
				{
					string chan = listView1.Items[j].SubItems[1].Text;
					Microsoft.ContentManagement.Publishing.Channel ch =(Channel) cmsApplicationContext.Searches.GetByPath(chan);		
					CreatePostings(ch);
					break;
				}
				else 
				{
					MessageBox.Show("Not a channel",
						Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);			
					break;
				}
			}
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Sets sort ordinals under every channel below the root. The designer disables this menu
		/// item.
		/// </summary>
		private void menuItem16_Click(object sender, System.EventArgs e)
		{
			this.Cursor = Cursors.WaitCursor;
			SortChannels(cmsApplicationContext.RootChannel);
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Applies the values from customproperties.xml next to the executable, and shows a warning
		/// if the file is missing. The designer disables this menu item.
		/// </summary>
		private void menuItem17_Click(object sender, System.EventArgs e)
		{
			XmlDocument xmlDoc = new XmlDocument();
			if (File.Exists(Application.StartupPath + "\\customproperties.xml"))
			{
				xmlDoc.Load(Application.StartupPath + "\\customproperties.xml");
				this.Cursor = Cursors.WaitCursor;
				CreateCustomProperties(xmlDoc);
				this.Cursor = Cursors.Arrow;
			}
			else
			{
				MessageBox.Show("XML file doesn't exist",
					Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);
            }
		}

		/// <summary>
		/// Only child elements of the first customproperties element whose name is "channel", in
		/// any case, are processed; other elements are skipped.
		/// </summary>
		private void CreateCustomProperties(XmlDocument xmlDoc)
		{
			XmlNode baseNode = xmlDoc.SelectSingleNode("//customproperties");
			foreach (XmlNode node in baseNode.ChildNodes) 
			{
				if (node.Name.ToLower() == "channel") 
				{
					CreateCustomProperty(node);
				}
			}
		}

		/// <summary>
		/// Takes the text of the name child as a relative channel path and the text of
		/// property/value as the new value. Starting from the first channel whose cpID property is
		/// "Root", it visits each grandchild under every child not named "corporate" and sets cpID
		/// on the channel at that relative path, if the property exists there.
		/// </summary>
		private void CreateCustomProperty(XmlNode Node)
		{
			if (Node != null)
			{
				XmlNode typeNode = Node.SelectSingleNode("name");
				XmlNode valueNode = Node.SelectSingleNode("property/value");
				string type = typeNode.InnerText;
				string value = valueNode.InnerText;
				ChannelCollection chColl = cmsApplicationContext.Searches.GetChannelsByCustomProperty("cpID", "Root");
				// Indexing the first result assumes at least one channel has cpID set to Root.
				Channel channel = chColl[0];
				foreach (Channel child in channel.Channels)
				{
					if (child.Name.ToLower() != "corporate")
					{
						foreach (Channel child2 in child.Channels)
						{
							// The cast sits outside the try, so only the property update and the
							// commit are protected.
							Channel c = (Channel) child2.GetByRelativePath(type);
							try
							{
								if (c.CustomProperties["cpID"] != null) 
								{
									c.CustomProperties["cpID"].Value = value;
								}
								// Commits once per grandchild, and an exception there is ignored,
								// so one failure does not stop the remaining grandchildren.
								cmsApplicationContext.CommitAll();
							}
							catch (Exception) 
							{
							}
						}
					}
				}
			}
		}

		private void  listView1_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
		}

		/// <summary>
		/// Reorders the direct children of the selected channel only; SortChannels does the
		/// recursive version.
		/// </summary>
		private void menuItem18_Click(object sender, System.EventArgs e)
		{
			ListView.SelectedIndexCollection c = this.listView1.SelectedIndices;
			this.Cursor = Cursors.WaitCursor;
			foreach(int j in c)
			{
				if (listView1.Items[j].SubItems[0].Text.ToLower() == "channel")
				{
					string chan = listView1.Items[j].SubItems[1].Text;
					Microsoft.ContentManagement.Publishing.Channel ch =(Channel) cmsApplicationContext.Searches.GetByPath(chan);		
					SetSortOrdinals(ch);
					break;
				}
				else 
				{
					MessageBox.Show("Not a channel",
						Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Warning);			
					break;
				}
			}
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Pairs a channel item with the two keys used for ordering: its runtime class name and its
		/// name.
		/// </summary>
		class	SortObject{
			public String Name;
			public String Type;
			public ChannelItem Item;
		}

		/// <summary>
		/// Orders by type name first and then by item name, both through String.CompareTo, which
		/// compares using the current culture.
		/// </summary>
		class CompareCI : IComparer
		{
			int IComparer.Compare(    
				Object x, Object y )    
			{        
				var xa = (SortObject)x;         
				var ya = (SortObject)y;          

				if(xa.Type.Equals(ya.Type))
				{
					return xa.Name.CompareTo(ya.Name);
				}
				return xa.Type.CompareTo(ya.Type);
			} 
		}

		/// <summary>
		/// Gives every direct child of the channel, of any item type, a sort ordinal from its
		/// position in the reversed order. Children "A" and "B" that are channels and a posting "C"
		/// sort as Channel A, Channel B, Posting C, then reverse, so C gets 0, B gets 1 and A gets
		/// 2. All changes are committed once at the end.
		/// </summary>
		public void SetSortOrdinals(Microsoft.ContentManagement.Publishing.Channel chan)
		{
			ArrayList arrList = new ArrayList();
			SortObject sortObject;
			foreach (ChannelItem item in chan.AllChildren)
			{
				sortObject = new SortObject();
				sortObject.Name = item.Name;
				sortObject.Type = item.GetType().Name;
				sortObject.Item = item;
				arrList.Add(sortObject);
			}
			arrList.Sort(new CompareCI());
			arrList.Reverse();

			for(int i=0; i< arrList.Count; i++) 
			{
				sortObject = (SortObject)arrList[i];
				sortObject.Item.SortOrdinal = i;
			}
			arrList.Clear();
			cmsApplicationContext.CommitAll();
		}

		/// <summary>
		/// Calls SetSortOrdinals on every descendant channel, but not on the channel passed in.
		/// </summary>
		public void SortChannels(Microsoft.ContentManagement.Publishing.Channel channel)
		{
			foreach (Channel chan in channel.Channels)
			{
				SetSortOrdinals(chan);
				if (chan.Channels != null)
				{
					SortChannels(chan);
				}
			}
		}

		/// <summary>
		/// Shows the author's information box.
		/// </summary>
		private void menuItem19_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show("Developed by G. Calvilin march 2005 developer@mail.example", 
				Form.ActiveForm.Text,MessageBoxButtons.OK,MessageBoxIcon.Information);			
		}
	}
}
