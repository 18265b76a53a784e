// Stand-in for the content server's publishing API, written from the calls of CMSTool's Form1.
// It is no server: it keeps its content in one XML repository file, the path in the environment
// variable CMS_REPOSITORY, else repository.xml beside this assembly. Changes stay in memory until
// CommitAll writes the whole repository back to its file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Microsoft.ContentManagement.Publishing
{
	public enum PublishingMode { Update }

	public class CmsApplicationContext : IDisposable
	{
		private string file;
		internal XmlDocument doc;
		internal string user;

		public void AuthenticateAsUser(string userName, string password, PublishingMode mode)
		{
			file = Environment.GetEnvironmentVariable("CMS_REPOSITORY");
			if (file == null || file == "")
				file = Path.Combine(Path.GetDirectoryName(typeof(CmsApplicationContext).Assembly.Location), "repository.xml");
			doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement u in doc.DocumentElement.SelectNodes("user"))
			{
				if (u.GetAttribute("name") == userName && u.GetAttribute("password") == password)
				{
					user = userName;
					return;
				}
			}
			doc = null;
			throw new UnauthorizedAccessException("Invalid user name or password for user '" + userName + "'");
		}

		public Channel RootChannel { get { return (Channel)Item(doc.DocumentElement["channel"]); } }
		public TemplateGallery RootTemplateGallery { get { return (TemplateGallery)Item(doc.DocumentElement["gallery"]); } }
		public Searches Searches { get { return new Searches(this); } }

		public void CommitAll()
		{
			doc.Save(file);
		}

		public void Dispose()
		{
			doc = null;
		}

		// The item that the element stands for, or null when it is none.
		internal HierarchyItem Item(XmlNode node)
		{
			HierarchyItem item;
			if (node == null) return null;
			switch (node.Name)
			{
				case "channel": item = new Channel(); break;
				case "posting": item = new Posting(); break;
				case "gallery": item = new TemplateGallery(); break;
				case "template": item = new Template(); break;
				default: return null;
			}
			item.context = this;
			item.node = (XmlElement)node;
			return item;
		}

		// Follows the '/'-separated names below start; the first match wins.
		internal HierarchyItem Find(XmlNode start, string path)
		{
			foreach (string name in path.Split('/'))
			{
				if (name == "") continue;
				XmlNode found = null;
				foreach (XmlNode child in start.ChildNodes)
				{
					if (found == null && child is XmlElement && ((XmlElement)child).GetAttribute("name") == name)
						found = child;
				}
				if (found == null) return null;
				start = found;
			}
			return Item(start);
		}
	}

	public class HierarchyItem
	{
		internal CmsApplicationContext context;
		internal XmlElement node;

		public string Name
		{
			get { return node.GetAttribute("name"); }
			set { node.SetAttribute("name", value); }
		}

		public string Path
		{
			get
			{
				HierarchyItem parent = context.Item(node.ParentNode);
				return (parent == null ? "" : parent.Path) + "/" + Name;
			}
		}

		public DateTime CreatedDate
		{
			get { return DateTime.Parse(node.GetAttribute("created"), CultureInfo.InvariantCulture); }
		}

		internal int Ordinal
		{
			get
			{
				string ordinal = node.GetAttribute("sortOrdinal");
				return ordinal == "" ? 0 : int.Parse(ordinal);
			}
		}

		// A snapshot of the child items of type T: highest SortOrdinal first, ties in repository order.
		internal L Children<L, T>() where L : List<T>, new() where T : HierarchyItem
		{
			L list = new L();
			foreach (XmlNode child in node.ChildNodes)
			{
				T item = context.Item(child) as T;
				if (item == null) continue;
				int i = 0;
				while (i < list.Count && list[i].Ordinal >= item.Ordinal) i++;
				list.Insert(i, item);
			}
			return list;
		}

		internal HierarchyItem Root(string path)
		{
			return context.Find(node.OwnerDocument.DocumentElement, path);
		}
	}

	public class ChannelItem : HierarchyItem
	{
		public string DisplayName { get { return node.GetAttribute("displayName"); } }

		public int SortOrdinal
		{
			get { return Ordinal; }
			set { node.SetAttribute("sortOrdinal", value.ToString()); }
		}
	}

	public class Channel : ChannelItem
	{
		public Channel Parent { get { return context.Item(node.ParentNode) as Channel; } }
		public string DefaultPostingName { get { return node.GetAttribute("defaultPostingName"); } }

		public TemplateGallery DefaultTemplateGallery
		{
			get { return Root(node.GetAttribute("gallery")) as TemplateGallery; }
			set { node.SetAttribute("gallery", value.Path); }
		}

		public ChannelCollection Channels { get { return Children<ChannelCollection, Channel>(); } }
		public List<Posting> Postings { get { return Children<List<Posting>, Posting>(); } }
		public List<ChannelItem> AllChildren { get { return Children<List<ChannelItem>, ChannelItem>(); } }

		public CustomPropertyCollection CustomProperties
		{
			get
			{
				CustomPropertyCollection properties = new CustomPropertyCollection();
				foreach (XmlElement property in node.SelectNodes("property"))
					properties.Add(new CustomProperty(property));
				return properties;
			}
		}

		public Posting CreatePosting(Template template)
		{
			XmlElement posting = node.OwnerDocument.CreateElement("posting");
			posting.SetAttribute("name", template.Name);
			posting.SetAttribute("displayName", template.Name);
			posting.SetAttribute("template", template.Path);
			node.AppendChild(posting);
			return (Posting)context.Item(posting);
		}

		public HierarchyItem GetByRelativePath(string path)
		{
			return context.Find(node, path);
		}
	}

	public class Posting : ChannelItem
	{
		public Template Template { get { return Root(node.GetAttribute("template")) as Template; } }

		// Locked postings carry the name of the user who holds the lock.
		public bool CanDelete
		{
			get
			{
				string lockedBy = node.GetAttribute("lockedBy");
				return lockedBy == "" || lockedBy == context.user;
			}
		}

		public void Submit()
		{
			node.SetAttribute("submitted", "true");
		}

		public void Delete()
		{
			node.ParentNode.RemoveChild(node);
		}
	}

	public class TemplateGallery : HierarchyItem
	{
		public TemplateGallery Parent { get { return context.Item(node.ParentNode) as TemplateGallery; } }
		public List<Template> Templates { get { return Children<List<Template>, Template>(); } }
		public TemplateGalleryCollection TemplateGalleries { get { return Children<TemplateGalleryCollection, TemplateGallery>(); } }
	}

	public class Template : HierarchyItem
	{
		public string SourceFile { get { return node.GetAttribute("sourceFile"); } }
		public string State { get { return node.GetAttribute("state"); } }
		public bool IsConnected { get { return node.GetAttribute("connected") == "true"; } }
	}

	public class CustomProperty
	{
		private XmlElement node;

		internal CustomProperty(XmlElement node)
		{
			this.node = node;
		}

		public string Name { get { return node.GetAttribute("name"); } }

		public string Value
		{
			get { return node.GetAttribute("value"); }
			set { node.SetAttribute("value", value); }
		}
	}

	public class ChannelCollection : List<Channel>
	{
	}

	public class TemplateGalleryCollection : List<TemplateGallery>
	{
		public TemplateGallery this[string name]
		{
			get { return Find(delegate(TemplateGallery gallery) { return gallery.Name == name; }); }
		}
	}

	public class CustomPropertyCollection : List<CustomProperty>
	{
		public CustomProperty this[string name]
		{
			get { return Find(delegate(CustomProperty property) { return property.Name == name; }); }
		}
	}

	public class Searches
	{
		private CmsApplicationContext context;

		internal Searches(CmsApplicationContext context)
		{
			this.context = context;
		}

		public HierarchyItem GetByPath(string path)
		{
			return context.Find(context.doc.DocumentElement, path);
		}

		public ChannelCollection GetChannelsByCustomProperty(string name, string value)
		{
			ChannelCollection channels = new ChannelCollection();
			foreach (XmlElement element in context.doc.SelectNodes("//channel"))
			{
				Channel channel = (Channel)context.Item(element);
				CustomProperty property = channel.CustomProperties[name];
				if (property != null && property.Value == value)
					channels.Add(channel);
			}
			return channels;
		}

		// Every gallery below the root gallery, at any depth.
		public TemplateGalleryCollection UserTemplateGalleries()
		{
			TemplateGalleryCollection galleries = new TemplateGalleryCollection();
			foreach (XmlElement gallery in context.doc.DocumentElement.SelectNodes("gallery//gallery"))
				galleries.Add((TemplateGallery)context.Item(gallery));
			return galleries;
		}
	}
}
