/*
 * These xUnit tests drive the main form through its menus and context menus, each against a fresh
 * temp copy of repository.xml that CMS_REPOSITORY points to before the form is created. Menu and
 * Click walk menu items by their text with '&' removed. Find and Row read cells of the form's
 * ListView. Saved reloads the repository file to check what was written to disk. Answer starts a
 * timer that records and handles every other visible form, so a dialog opened by a menu click can
 * be filled in and pressed while that click is still blocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CMSTool;
using Xunit;

// Form1.cmsApplicationContext is static: one collection, so no two tests run at once.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace CMSTool.Tests
{
	// Drives the main form as a user would, on a copy of the sample repository.
	public class FormTests : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates an empty file. The constructor overwrites it with the sample,
		/// and Dispose deletes it, so each test instance gets its own repository.
		/// </summary>
		private string repository = Path.GetTempFileName();
		private Form1 form;
		/// <summary>
		/// This is the Windows Forms timer, so Tick runs on the UI thread. That includes the
		/// message loop of a modal dialog, which lets Answer act while ShowDialog is blocking.
		/// </summary>
		private Timer timer = new Timer();
		/// <summary>
		/// Captions are kept in the order the handler sees them. A dialog still visible at a later
		/// tick is recorded again.
		/// </summary>
		private List<string> dialogs = new List<string>();

		public FormTests()
		{
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "repository.xml"), repository, true);
			// This must happen before the form is created and shown, so that the repository the
			// form opens is this copy.
			Environment.SetEnvironmentVariable("CMS_REPOSITORY", repository);
			form = new Form1();
			form.Show();
			form.Activate();
			// Processes pending messages so the form has finished showing before a test starts
			// clicking.
			Application.DoEvents();
		}

		public void Dispose()
		{
			// The timer is stopped first, so no handler acts on dialogs while the form is closing.
			timer.Stop();
			form.Close();
			File.Delete(repository);
		}

		private ListView List
		{
			// Only the form's top-level controls are searched, and the first ListView wins. The
			// result is null when there is none.
			get { foreach (Control control in form.Controls) if (control is ListView) return (ListView)control; return null; }
		}

		private void Click(Menu menu, params string[] texts)
		{
			// Each text picks a child of the current menu, for example MainMenu, then File, then
			// Process, then Channels. A name with no match leaves the menu where it was.
			foreach (string text in texts)
				foreach (MenuItem item in menu.MenuItems)
					if (item.Text.Replace("&", "") == text) { menu = item; break; }
			// A wrong path fails here, because the last item's text differs. If nothing matched at
			// the top, the cast of the MainMenu throws instead.
			Assert.Equal(texts[texts.Length - 1], ((MenuItem)menu).Text.Replace("&", ""));
			((MenuItem)menu).PerformClick();
		}

		private void Menu(params string[] texts)
		{
			Click(form.Menu, texts);
		}

		// File > Process > Channels, select the row, then the context menu item.
		private void OnChannel(string type, string path, string text)
		{
			Menu("File", "Process", "Channels");
			// Find returns null for a missing row, so a wrong type or path fails here with an
			// exception.
			Find(type, path).Selected = true;
			Click(List.ContextMenu, text);
		}

		private ListViewItem Find(string first, string second)
		{
			// Rows are matched on their first two cells, and the first match wins.
			foreach (ListViewItem item in List.Items)
				if (item.SubItems[0].Text == first && item.SubItems[1].Text == second) return item;
			return null;
		}

		private string[] Row(string first, string second)
		{
			ListViewItem item = Find(first, second);
			string[] cells = new string[item.SubItems.Count];
			for (int i = 0; i < cells.Length; i++) cells[i] = item.SubItems[i].Text;
			return cells;
		}

		// Every dialog that opens while the test runs is handed to act; its caption is kept in dialogs.
		private void Answer(Action<Form> act)
		{
			// Each call adds another Tick handler, and each test calls Answer at most once. Fifty
			// milliseconds is the polling interval.
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// OpenForms is copied first because act may close a dialog, which would change the
				// collection while it is being enumerated.
				List<Form> forms = new List<Form>();
				foreach (Form open in Application.OpenForms) forms.Add(open);
				foreach (Form dialog in forms)
				{
					// The main form and hidden forms are skipped, so a dialog closed by act is not
					// handled again.
					if (dialog == form || !dialog.Visible) continue;
					dialogs.Add(dialog.Text);
					act(dialog);
				}
			};
			timer.Start();
		}

		private static T Control<T>(Form dialog, string text) where T : Control
		{
			foreach (Control control in dialog.Controls)
				if (control is T && (text == null || control.Text.Replace("&", "") == text)) return (T)control;
			return null;
		}

		private static void Press(Form dialog, string button)
		{
			// A missing button gives null, so the test fails with an exception here.
			Control<Button>(dialog, button).PerformClick();
		}

		private XmlElement Saved(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(repository);
			string xpath = "/repository";
			foreach (string name in path.Substring(1).Split('/'))
				xpath += "/*[@name='" + name + "']";
			return (XmlElement)doc.SelectSingleNode(xpath);
		}

		private string Saved(string path, string element, string attribute)
		{
			List<string> values = new List<string>();
			// Only direct children with that element name are read, in file order. An element
			// without the attribute adds an empty entry, and the values are joined with commas,
			// such as "Welcome,Annual Report".
			foreach (XmlElement child in Saved(path).SelectNodes(element))
				values.Add(child.GetAttribute(attribute));
			return string.Join(",", values.ToArray());
		}

		[Fact]
		public void StartSignsInWithTheConfigUser()
		{
			// After Activate the main form is the active one. The root channel named Channels has
			// no channel parent, so its path is "/Channels".
			Assert.Equal("CMS Tool 2005", Form.ActiveForm.Text);
			Assert.Equal("/Channels", Form1.cmsApplicationContext.RootChannel.Path);
		}

		[Fact]
		public void StartWithoutConfigWarnsUnderTheFormsTitle()
		{
			string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.xml");
			// The file is moved aside so the new form starts without its configuration. The
			// finally block moves it back even when an assertion fails, so later tests still find
			// it.
			File.Move(config, config + ".off");
			form.Hide();
			Application.DoEvents();
			Form1 started = new Form1();
			try
			{
				// The answer is registered before Show because the warning dialog blocks inside
				// Show.
				Answer(dialog => Press(dialog, "OK"));
				Assert.ThrowsAny<Exception>(delegate { started.Show(); });
			}
			finally
			{
				started.Dispose();
				File.Move(config + ".off", config);
			}
			// Exactly one dialog was seen, and it carries the form's title.
			Assert.Equal(new string[] { "CMS Tool 2005" }, dialogs.ToArray());
		}

		[Fact]
		public void ProcessChannelsListsChannelsPropertiesAndPostings()
		{
			Menu("File", "Process", "Channels");
			// Channel rows hold type, path, name, gallery path and default posting name. Custom
			// property rows hold the property's name and value in place of the name and gallery.
			// Posting rows hold name, display name and template path.
			Assert.Equal(new string[] { "Channel", "/Channels/www/corporate", "Corporate", "/Templates/corporate/news", "welcome" }, Row("Channel", "/Channels/www/corporate"));
			Assert.Equal(new string[] { "Custom Property", "/Channels/www", "cpID", "Root", "" }, Row("Custom Property", "/Channels/www"));
			Assert.Equal(new string[] { "Posting", "/Channels/www/sections/news", "Launch", "Product Launch", "/Templates/corporate/products/Product" }, Row("Posting", "/Channels/www/sections/news"));
			Assert.Equal(System.Drawing.Color.LightGray, Find("Channel", "/Channels/www/sections/news").BackColor);
			Assert.NotEqual(System.Drawing.Color.LightGray, Find("Channel", "/Channels/www/sections").BackColor);
			// The sample repository yields 16 rows in all.
			Assert.Equal(16, List.Items.Count);
		}

		[Fact]
		public void ChannelWithoutGalleryShowsAnEmptyGalleryCell()
		{
			Menu("File", "Process", "Channels");
			// A channel with no gallery attribute resolves Root("") to the repository element.
			// That element is no item, so the gallery is null and cell 3 is empty.
			Assert.Equal("", Row("Channel", "/Channels/www/sections")[3]);
			Assert.Equal("", Row("Channel", "/Channels/www/sections/products")[3]);
		}
		[Fact]
		public void ProcessTemplateGalleryListsGalleriesAndTemplates()
		{
			Menu("File", "Process", "Template Gallery");
			// Gallery rows leave cells 3 to 5 empty. Dates are compared through DateTime.ToString,
			// so the test holds in any culture. The template's "False" is the bool's ToString for
			// IsConnected.
			Assert.Equal(new string[] { "Template Gallery", "products", "/Templates/corporate/products", "", "", "", new DateTime(2005, 1, 13, 11, 0, 0).ToString() }, Row("Template Gallery", "products"));
			Assert.Equal(new string[] { "Template", "addProduct", "/Templates/corporate/products/addProduct", "/cms/templates/addproduct.aspx", "CheckedOut", "False", new DateTime(2005, 1, 13, 11, 20, 0).ToString() }, Row("Template", "addProduct"));
			Assert.Equal(System.Drawing.Color.LightGray, Find("Template Gallery", "products").BackColor);
			Assert.NotEqual(System.Drawing.Color.LightGray, Find("Template Gallery", "corporate").BackColor);
			Assert.Equal(8, List.Items.Count);
		}

		[Fact]
		public void ExportWritesTheListToExcel()
		{
			string book = Path.Combine(Path.GetTempPath(), "Book1.txt");
			// The old file is deleted so a stale export cannot pass the test.
			File.Delete(book);
			Menu("File", "Process", "Channels");
			Menu("File", "Export");
			string[] lines = File.ReadAllLines(book);
			Assert.Equal("Type\tChannel Path\tName\tDefault Template Gallery\tDefault Posting name(1st page)", lines[0]);
			Assert.Equal(List.Items.Count + 1, lines.Length);
			Assert.Equal(string.Join("\t", Row("Channel", "/Channels/www/corporate")), lines[3]);
		}

		[Fact]
		public void SearchListsThePostingsOnTheTemplate()
		{
			// The lower-case search text in the other test and this upper-case text both find the
			// News template's postings, so the match ignores case.
			Answer(dialog => { Control<TextBox>(dialog, null).Text = "NEWS"; Press(dialog, "OK"); });
			Menu("Tools", "Search");
			Assert.Equal(new string[] { "Enter the template name to search for" }, dialogs.ToArray());
			Assert.Equal(new string[] { "Welcome", "/Channels/www/corporate/Welcome", "/Templates/corporate/news/News", "News" }, Row("Welcome", "/Channels/www/corporate/Welcome"));
			Assert.NotNull(Find("Annual Report", "/Channels/www/corporate/Annual Report"));
			Assert.Equal(2, List.Items.Count);
		}

		[Fact]
		public void PostingWhoseTemplateIsGoneIsListedAndSkippedBySearch()
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(repository);
			// The first template named Product is removed from the saved file, so the Launch
			// posting's template path no longer resolves and its template cell shows empty.
			XmlNode product = doc.SelectSingleNode("//template[@name='Product']");
			product.ParentNode.RemoveChild(product);
			doc.Save(repository);
			Menu("File", "Process", "Channels");
			Assert.Equal("", Row("Posting", "/Channels/www/sections/news")[4]);
			Answer(dialog => { Control<TextBox>(dialog, null).Text = "News"; Press(dialog, "OK"); });
			Menu("Tools", "Search");
			// Searching "News" still gives the same two rows, and the posting whose template is
			// gone is not among them.
			Assert.Equal(2, List.Items.Count);
		}

		[Fact]
		public void SearchRefusesABlankTemplateName()
		{
			bool refused = false;
			Answer(dialog =>
			{
				// Whitespace only is refused. After OK the dialog is still visible and its error
				// label reads "Required". Cancel then closes it, so the menu click returns.
				Control<TextBox>(dialog, null).Text = "  ";
				Press(dialog, "OK");
				refused = dialog.Visible && Control<Label>(dialog, "Required") != null;
				Press(dialog, "Cancel");
			});
			Menu("Tools", "Search");
			Assert.True(refused);
			// After the cancelled search, column 1 is still headed "Channel Path".
			Assert.Equal("Channel Path", List.Columns[1].Text);
		}

		[Fact]
		public void CreatePostingUsesTheTemplatesWithoutAdd()
		{
			OnChannel("Channel", "/Channels/www/corporate", "Create Posting");
			// CreatePosting appends the element and names it after its template, so News comes
			// last. Submit marks it submitted="true".
			Assert.Equal("Welcome,Annual Report,News", Saved("/Channels/www/corporate", "posting", "name"));
			Assert.Equal("true", Saved("/Channels/www/corporate/News").GetAttribute("submitted"));
		}

		[Fact]
		public void CreatePostingOnARowThatIsNoChannelChangesNothing()
		{
			Answer(dialog => Press(dialog, "OK"));
			// The selected row is the posting row that shares the channel's path. Create Posting
			// only shows one message captioned with the form's title, and the file keeps its two
			// postings.
			OnChannel("Posting", "/Channels/www/corporate", "Create Posting");
			Assert.Equal(new string[] { "CMS Tool 2005" }, dialogs.ToArray());
			Assert.Equal("Welcome,Annual Report", Saved("/Channels/www/corporate", "posting", "name"));
		}

		[Fact]
		public void Create25PostingsNamesThemAfterTheAddTemplates()
		{
			OnChannel("Channel", "/Channels/www/sections/news", "Create 25 Postings");
			Assert.Equal("Launch,Product 1,Product 2,Product 3,Product 4,Product 5", Saved("/Channels/www/sections/news", "posting", "name"));
		}

		[Fact]
		public void CreatePostingsRecursiveFillsEveryChannelBelow()
		{
			Answer(dialog => Press(dialog, "OK"));
			OnChannel("Channel", "/Channels/www/sections", "Create Postings Recursive");
			Assert.Equal("Launch,Product", Saved("/Channels/www/sections/news", "posting", "name"));
			Assert.Equal("", Saved("/Channels/www/sections", "posting", "name"));
			// Three dialogs were each answered with OK during the recursive run.
			Assert.Equal(3, dialogs.Count);
		}

		[Fact]
		public void DeletePostingsKeepsThePostingLockedByAnotherUser()
		{
			OnChannel("Channel", "/Channels/www/corporate", "Delete Postings");
			// Welcome is deleted. Annual Report stays because its lockedBy names a user other than
			// the one signed in, so CanDelete is false.
			Assert.Equal("Annual Report", Saved("/Channels/www/corporate", "posting", "name"));
		}

		[Fact]
		public void DeletePostingsRecursiveEmptiesEveryChannelBelow()
		{
			Answer(dialog => Press(dialog, "Yes"));
			OnChannel("Channel", "/Channels/www", "Delete Postings Recursive");
			// One confirmation, answered Yes, covers the whole run. The locked posting in
			// corporate survives it.
			Assert.Single(dialogs);
			Assert.Equal("", Saved("/Channels/www/sections/news", "posting", "name"));
			Assert.Equal("Annual Report", Saved("/Channels/www/corporate", "posting", "name"));
		}

		[Fact]
		public void SortChannelsRecursiveNumbersChildrenThatShareAName()
		{
			OnChannel("Channel", "/Channels/www/sections/news", "Create Posting");
			Click(List.ContextMenu, "Create Posting");
			Click(List.ContextMenu, "Sort Channels Recursive");
			Assert.Equal("Launch,Product,Product", Saved("/Channels/www/sections/news", "posting", "name"));
			// Launch gets 2, and the two postings named Product get 0 and 1 in either order, so
			// both orders are accepted. The archive channel then gets 3.
			Assert.Contains(Saved("/Channels/www/sections/news", "posting", "sortOrdinal"), new string[] { "2,0,1", "2,1,0" });
			Assert.Equal("3", Saved("/Channels/www/sections/news/archive").GetAttribute("sortOrdinal"));
		}

		[Fact]
		public void SortAllChannelsSortsEveryChannelBelowTheRoot()
		{
			Menu("Tools", "Sort All Channels");
			// Of the two channels under www, the first saved gets 1 and the second gets 0.
			Assert.Equal("1,0", Saved("/Channels/www", "channel", "sortOrdinal"));
			Assert.Equal("0,1", Saved("/Channels/www/corporate", "posting", "sortOrdinal"));
			Assert.Equal("2", Saved("/Channels/www/corporate/news").GetAttribute("sortOrdinal"));
		}

		[Fact]
		public void GenerateDefaultTemplateGalleriesUsesTheGalleryNamedAsTheChannel()
		{
			Menu("Tools", "Generate Def. Temp. Gall");
			Menu("File", "Process", "Channels");
			// Each channel gets the gallery named like the channel, such as products giving
			// /Templates/corporate/products. An archive channel gets /Templates/archive.
			Assert.Equal("/Templates/corporate/products", Row("Channel", "/Channels/www/sections/products")[3]);
			Assert.Equal("/Templates/corporate/news", Row("Channel", "/Channels/www/sections/news")[3]);
			Assert.Equal("/Templates/archive", Row("Channel", "/Channels/www/sections/products/archive")[3]);
		}

		[Fact]
		public void UpdateCustomPropertiesSetsCpIDOutsideCorporate()
		{
			Menu("Tools", "Update Customproperties");
			// cpID is set to 2005 in archives outside corporate, while the one under corporate
			// keeps 2004.
			Assert.Equal("2005", Saved("/Channels/www/sections/news/archive", "property", "value"));
			Assert.Equal("2005", Saved("/Channels/www/sections/products/archive", "property", "value"));
			Assert.Equal("2004", Saved("/Channels/www/corporate/news/archive", "property", "value"));
		}
	}
}
