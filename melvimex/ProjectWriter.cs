/*
 * Wraps an XmlWriter: beginNode and endNode must pair up like the XML nesting, and attributes go
 * on the most recently opened element before any child is opened. Dispose finishes the document
 * and closes the file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace melvimex
{
	/// <summary>
	/// プロジェクトファイル(XML)を書き出す。
	/// ノードは入れ子になり、属性は開いているノードに付く。
	/// </summary>
	public class ProjectWriter : IDisposable
	{
		private XmlWriter writer;
		private readonly string relativePathRoot;

		/// <param name="path">書き出し先のプロジェクトファイル</param>
		public ProjectWriter(string path)
		{
			string full_path = Path.GetFullPath(path);
			// The folder path ends with a separator, so a project at C:\work\a.xml gives C:\work\.
			this.relativePathRoot = Path.GetDirectoryName(full_path) + Path.DirectorySeparatorChar;
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// UTF-8 without a byte order mark.
			settings.Encoding = new UTF8Encoding(false);
			this.writer = XmlWriter.Create(full_path, settings);
			this.writer.WriteStartDocument();
		}

		/// <summary>相対パスの基準となるプロジェクトのフォルダ</summary>
		public string RelativePathRoot
		{
			get { return this.relativePathRoot; }
		}

		public void beginNode(string name)
		{
			this.writer.WriteStartElement(name);
		}

		public void writeAttribute(string name, string value)
		{
			this.writer.WriteAttributeString(name, value);
		}

		public void endNode()
		{
			this.writer.WriteEndElement();
		}

		/// <summary>書き出しを終えてファイルを閉じる</summary>
		public void Dispose()
		{
			if (this.writer != null)
			{
				// WriteEndDocument also closes any elements still open; clearing the field makes a
				// second Dispose do nothing.
				this.writer.WriteEndDocument();
				this.writer.Dispose();
				this.writer = null;
			}
		}
	}
}
