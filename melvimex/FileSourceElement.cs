/*
 * Abstract base for source elements read from a media file. It keeps the file URI, an optional
 * proxy URI and an interlaced-output flag, and leaves the extension list and media info to
 * subclasses. save writes a File node, and the static helpers read its attributes back from an
 * XmlReader positioned on that node's start tag, so attribute names on both sides must stay in
 * step.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

namespace melvimex
{
	public abstract class FileSourceElement : SourceElement {
        protected string privateFileUri;
        protected string privateProxyFileUri;

        public abstract List<string> CreateExtList();

		public abstract void initMediaInfo([MarshalAs(UnmanagedType.U1)]Boolean force_init);
		public abstract void resetMediaInfo();
		public abstract ValueType getMediaInfo();
		public abstract void setMediaInfo(ValueType info);

        public virtual Int32 defaultPriority { get { return 0; } }
        /// <summary>
        /// Falls back to defaultPriority, so a subclass that overrides only defaultPriority changes
        /// both values.
        /// </summary>
        public virtual Int32 integratedCodecPriority { get { return this.defaultPriority; } }

        public virtual String fileUri {
            get { return this.privateFileUri; }
            set { this.privateFileUri = value; }
        }
        public virtual String proxyFileUri {
            get { return this.privateProxyFileUri; }
            set { this.privateProxyFileUri = value; }
        }
        private Boolean interlacedOutput = false;
        public virtual Boolean isInterlacedOutput {
            [return : MarshalAs(UnmanagedType.U1)]
                get {
                return this.interlacedOutput;
            } [param : MarshalAs(UnmanagedType.U1)]
                set {
                this.interlacedOutput = value;
            }
        }

        public override void save(ProjectWriter writer) {
            writer.beginNode("File");
            writer.writeAttribute("Name", this.Info.Name);
            writer.writeAttribute("CharCode", this.Info.CharCode);
            writer.writeAttribute("Version", String.Format("{0}.{1}.{2}", this.Info.MajorVersion, this.Info.MinorVersion, this.Info.BuildVersion));
            writer.writeAttribute("Uri", this.fileUri);
            // ProxyUri is written only when set, and loadProxyFileUri turns an absent or empty
            // attribute back into null.
            if (this.proxyFileUri != null) {
                writer.writeAttribute("ProxyUri", this.proxyFileUri);
            }
            writer.writeAttribute("InPoint", this.InPoint.ToString());
            writer.writeAttribute("OutPoint", this.OutPoint.ToString());
            // A relative path has an empty root and gets no RelativeUri. For a rooted path, for
            // example RelativePathRoot C:\proj\a.xml and file C:\proj\media\clip.avi,
            // MakeRelativeUri gives media/clip.avi, and unescaping turns %20 back into a space.
            if (Path.GetPathRoot(this.fileUri).CompareTo("") != 0) {
                // 相対パスも記録
                try {
                    // A malformed root or file URI throws UriFormatException, which only drops
                    // RelativeUri; URIs that are not file URIs get no RelativeUri either.
                    Uri root_uri = new Uri(writer.RelativePathRoot);
                    Uri uri = new Uri(this.fileUri);
                    if (uri.IsFile) {
                        Uri relative_uri = root_uri.MakeRelativeUri(uri);
                        writer.writeAttribute("RelativeUri", Uri.UnescapeDataString(relative_uri.ToString()));
                    }
                }
                catch (System.UriFormatException) {
                    // なにもしない。
                }
            }
            this.writeParamList(writer);
            this.writeEffectList(writer);
            this.writeOptionalData(writer);
            writer.endNode();
        }
        ///////////////////////////////////////////
        // ユーティリティ

        public static String loadFileUri(XmlReader reader) {
            // Debug.Assert fires only in debug builds. Otherwise each helper reads the attribute
            // from whatever node the reader is on, and returns null if the attribute is absent.
            if ( !(reader.Name == "File" && reader.NodeType == XmlNodeType.Element) ) {
                Debug.Assert(false);
            }
            return reader.GetAttribute("Uri");
        }
        public static String loadFileRelativeUri(XmlReader reader) {
            if ( !(reader.Name == "File" && reader.NodeType == XmlNodeType.Element) ) {
                Debug.Assert(false);
            }
            return reader.GetAttribute("RelativeUri");
        }
        public static String loadProxyFileUri(XmlReader reader) {
            if ( !(reader.Name == "File" && reader.NodeType == XmlNodeType.Element) ) {
                Debug.Assert(false);
            }
            String proxyUri = reader.GetAttribute("ProxyUri");
            if ( !String.IsNullOrEmpty(proxyUri) ) {
                return proxyUri;
            } else {
                return null;
            }
        }
        public static String loadFileElementName(XmlReader reader) {
            if ( !(reader.Name == "File" && reader.NodeType == XmlNodeType.Element) ) {
                Debug.Assert(false);
            }
            return reader.GetAttribute("Name");
        }
        public static String loadFileElementCharCode(XmlReader reader) {
            if ( !(reader.Name == "File" && reader.NodeType == XmlNodeType.Element) ) {
                Debug.Assert(false);
            }
            return reader.GetAttribute("CharCode");
        }
	}

}
