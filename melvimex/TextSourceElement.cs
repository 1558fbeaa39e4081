/*
 * Defines an abstract timeline element that shows a text document on screen, together with a
 * static helper that saves and restores the default font. Each instance keeps a BaseTextProperty
 * holding the FlowDocument and its styling, plus two animatable percent parameters: a typing
 * reveal count and a scroll speed. initialize and setLoadedTextProperty build or restore that
 * state, then size the element from the laid-out text and cap the typing parameter at the
 * character count. getProperty snapshots the state under a lock and fills in the parameter values
 * at a given time. A counter records redraw requests that a renderer can check and clear.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Xml;

using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text;

namespace melvimex
{
    /// <summary>
    /// Derived classes must supply initMediaInfo. The shared state here (textProperty and
    /// requestRenderingCount) is read and written under thisLock.
    /// </summary>
    public abstract class TextSourceElement : SourceElement
	{
		#region プロパティ
		/// <summary>
		/// IDInPoint and IDOutPoint are both attribute names written by save and keys read by
		/// setLoadedTextProperty, so the two sides must change together.
		/// </summary>
		public static string IDInPoint = "InPoint";
        public static string IDOutPoint = "OutPoint";
		public static string FlowDocument = "FlowDocument";

		#region テキストの信号記録用ID
        public static string SaveDataNode = "Text";
        #endregion

		#region 見える部分のID
        /// <summary>
        /// The display name comes from MessageTable, while the CharCode constant on the next line
        /// is the key findParam uses to locate the parameter.
        /// </summary>
        public static string TextDispAnime = MessageTable.get("textTypingAnimation");
        public static string CharCodeTextDispAnime = "TextDispAnime";
        /// <summary>
        /// These bounds are only the starting range, because the upper limit is later reset to the
        /// document's character count.
        /// </summary>
        public static int TextDispAnimeMinValue = 0;
        public static int TextDispAnimeMaxValue = 100;
        #endregion
        #region スクロールスピードのID
        /// <summary>
        /// ScrollSpeedDefaultValue is also the divisor in getProperty, so a value of 50 gives a
        /// rate of 1.0, 100 gives 2.0 and 0 gives 0.0.
        /// </summary>
        public static string ScrollSpeed = MessageTable.get("textScrollSpeed");
        public static string CharCodeScrollSpeed = "ScrollSpeed";
        public static double ScrollSpeedMinValue = 0.0;
        public static double ScrollSpeedMaxValue = 100.0;
        public static double ScrollSpeedDefaultValue = 50.0;
        #endregion

        //flowDocument が持てない情報を持つ
		private BaseTextProperty textProperty;
		#endregion
		
		#region メンバ変数
		/// <summary>
		/// thisLock is given a fresh object in deepCopy, so a copy never contends with the element
		/// it came from.
		/// </summary>
		private object thisLock;
        #endregion

        /// <summary>
        /// 要素のインスタンス生成時にテキストに関する初期化を行う
        /// </summary>
        private void InitThis()
        {
            this.thisLock = new object();

            this.textProperty = new BaseTextProperty();

			// A count of zero means no redraw is pending.
			this.requestRenderingCount = 0;


			// TextDispAnimeMaxValue is passed twice, the second time in the slot where the
			// scroll-speed parameter below receives its default.
			ParamDouble typingAnime = new ParamDouble(TextDispAnime, CharCodeTextDispAnime, TextDispAnimeMaxValue, TextDispAnimeMinValue, TextDispAnimeMaxValue);
            typingAnime.AnimationIsEnable = true;
            typingAnime.isPercentValue = true;
            // Both parameters go into ParamList, which is what findParam, save and the load loop
            // search by CharCode.
            this.ParamList.Add(typingAnime);
            ParamDouble scrollSpeed = new ParamDouble(ScrollSpeed, TextSourceElement.CharCodeScrollSpeed, ScrollSpeedMaxValue, ScrollSpeedMinValue, ScrollSpeedDefaultValue);
            scrollSpeed.AnimationIsEnable = true;
            scrollSpeed.isPercentValue = true;
            this.ParamList.Add(scrollSpeed);
        }

        /// <summary>
        /// 排他処理開始
        /// </summary>
        private void EnterLock()
        {
            Monitor.Enter(this.thisLock);
        }
        /// <summary>
        /// 排他処理終了
        /// </summary>
        private void ExitLock()
        {
            Monitor.Exit(this.thisLock);
        }

		/// <summary>
		/// Builds the placeholder document: one margin-free paragraph holding a localized sample
		/// text in white. The font size and line spacing are converted from point values for a w by
		/// h resolution.
		/// </summary>
		private static FlowDocument InitializeFlowDocument(double w, double h)
		{
			Run run = new Run(MessageTable.get("TextEffectInputText"));
				run.FontFamily = BaseTextProperty.DefaultFontFamily;
				run.FontSize = BaseTextProperty.GetFontSizeFromPoint(w, h, BaseTextProperty.DefaultFontPoint);
				run.Foreground = Brushes.White;
			Paragraph p = new Paragraph();
				p.Inlines.Add(run);
				// The line height is the font size plus the converted line-spacing size, so the
				// gap between lines scales with the resolution just as the text does.
				p.LineHeight = run.FontSize + BaseTextProperty.GetFontSizeFromPoint(w, h, BaseTextProperty.DefaultLineSpacePoint);
				p.Foreground = run.Foreground;
				p.Margin = new Thickness(0.0);

			FlowDocument document = new FlowDocument();
				document.Blocks.Add(p);
				document.Foreground = run.Foreground;
			return document;
		}

		#region コンストラクタ
		/// <summary>
		/// If InitThis throws, Dispose(true) runs before the exception propagates, so a partly
		/// built element is still released.
		/// </summary>
		public TextSourceElement()
		{
			bool isSuccess = false;
			try
			{
				InitThis();
				isSuccess = true;
			}
			finally
			{
				if (isSuccess == false)
				{
					this.Dispose(true);
				}
			}
        }
        #endregion

        #region SourceElement使用可能なメソッド
        /// <summary>
        /// MemberwiseClone makes a shallow copy under the lock. Every field that must not be shared
        /// (lock, text property, parameter list, sub-elements) is then replaced, and the resource
        /// state is reset to None.
        /// </summary>
        public override object deepCopy()
        {
			Monitor.Enter(this.thisLock);
			try
			{
				TextSourceElement copyObject = this.MemberwiseClone() as TextSourceElement;

				if (copyObject == null) return null;

				copyObject.InstanceResourceState = ResourceState.None;

				copyObject.thisLock = new object();
				// 読み込まれているテキストデータを複製
				copyObject.textProperty = this.textProperty.deepCopy();
				// プロパティのパラメータをディープコピー
				copyObject.ParamList = this.paramDeepCopy();
				// 下位要素をディープコピー
				copyObject.SubElementList = this.subElementDeepCopy();
				return copyObject;
			}
			finally
			{
				Monitor.Exit(this.thisLock);
			}
		}
		/// <summary>
		/// Text has no sound, so both audio render entry points return null.
		/// </summary>
		public override AudioPacket onRenderAudio(DrawSchedule info)
		{
			return null;
		}
		public override AudioPacket renderAudio(DrawSchedule info)
		{
			return null;
		}

		/// <summary>
		/// 1.0E+9 divided by the fixed rate of 30 gives 33333333.33, which the cast truncates to
		/// 33333333.
		/// </summary>
		public override long OneFrameTime
		{
			get { return (long)(1.0E+9 / this.FrameRate); }
		}
		public override double FrameRate
		{
			get { return 30.0; }
		}
        public override bool hasVisual
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return true; }
        }
        public override bool hasAudio
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
        }
        public override bool isMovieSource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
        }
        public override bool isTextSource
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return true; }
        }
        public override bool hasAnotherViewMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return true; }
        }
        /// <summary>
        /// A text element plays exactly when its parent's schedule says the parent is playing.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isPlayTime(DrawSchedule schd)
        {
            return schd.isParentPlayTime;
        }
        /// <summary>
        /// Writes one "Text" node whose Version attribute joins the three version parts with dots,
        /// for example 1.2.3. The text property's own data, the in and out points and the
        /// parameters follow it.
        /// </summary>
        public override void save(ProjectWriter writer)
        {
            writer.beginNode(SaveDataNode);
                writer.writeAttribute("Name", this.Info.Name);
				writer.writeAttribute("CharCode", this.Info.CharCode);
				StringBuilder sb_version = new StringBuilder();
					sb_version.Append(this.Info.MajorVersion);
					sb_version.Append(".");
					sb_version.Append(this.Info.MinorVersion);
					sb_version.Append(".");
					sb_version.Append(this.Info.BuildVersion);
                writer.writeAttribute("Version", sb_version.ToString());

				this.textProperty.save(writer);

                // The points are written as strings, but setLoadedTextProperty casts the
                // dictionary values straight to long, so whatever builds that dictionary must
                // convert them.
                writer.writeAttribute(IDInPoint, InPoint.ToString());
                writer.writeAttribute(IDOutPoint, OutPoint.ToString());

                writeParamList(writer);
            writer.endNode();
        }
		
		#region 更新処理系
		#region loadされた値をセット
		/// <summary>
		/// Any argument that is not a Dictionary&lt;string, Object&gt; is ignored without an error.
		/// </summary>
		public void setLoadedTextProperty(Object text_property)
		{
			if (text_property is Dictionary<string, Object>)
			{
				Dictionary <string,Object> dictionary = (Dictionary <string,Object>)text_property;
				this.textProperty.setLoadedTextProperty(text_property);
				this.Width = this.textProperty.width;
				this.Height = this.textProperty.height;
				// A saved entry without a document falls back to the placeholder, sized for the
				// restored resolution.
				if (this.textProperty.document == null)
				{
					this.textProperty.document = InitializeFlowDocument(textProperty.resolutionWidth, textProperty.resolutionHeight);
				}
				Debug.Assert(this.textProperty.document != null);
					this.textProperty.serializeFlowDocument();
					this.textProperty.serializeFlowDocumentBlocks();
				ParamDouble textDispAnimeParam = this.findParam(TextSourceElement.CharCodeTextDispAnime) as ParamDouble;
					Debug.Assert(textDispAnimeParam != null);
					// The typing parameter's maximum becomes the text length, for example 5 for
					// "Hello". An empty text gives 0, which is raised to MinValue + 1 so the range
					// never collapses.
					double new_Value = (double)FlowDocumentHelper.GetText(this.textProperty.document).Length;
					if ((new_Value - textDispAnimeParam.MinValue) <= 0)
                    {
                        new_Value = textDispAnimeParam.MinValue + 1;
                    }
					textDispAnimeParam.resetLimitValue(textDispAnimeParam.MinValue, new_Value);

				long in_point = 0;
                    if (dictionary.ContainsKey(TextSourceElement.IDInPoint))
                    {
                        // The cast requires a boxed long, and any other boxed type throws
                        // InvalidCastException.
                        in_point = (long)dictionary[TextSourceElement.IDInPoint];
                    }
				long out_point = 0;
                    if (dictionary.ContainsKey(TextSourceElement.IDOutPoint))
                    {
                        out_point = (long)dictionary[TextSourceElement.IDOutPoint];
                    }
                // A missing key leaves that point at 0.
                setInOutPoint(in_point, out_point);

				if (dictionary.ContainsKey("ParamList"))
				{
					//パラメータのリストが存在しているなら、すべてのパラメータをセットする
					List<IParam> param_list = dictionary["ParamList"] as List<IParam>;
					if (param_list != null)
    				{
                    	// Loaded parameters are matched to existing ones by CharCode, and entries
                    	// with no match are skipped.
                    	foreach(IParam param_item in param_list)
                    	{
                         	IParam param = findParam(param_item.CharCode);
                        	if (param != null)
                        	{
                            	param.setValue(param_item);
                       		}
                    	}
					}
                }
            }
        }
		#endregion
		#region テキスト内容のセット/ゲット
		/// <summary>
        /// 時刻に合わせたエフェクト情報を取得する
        /// </summary>
        /// <param name="time">時刻</param>
        /// <returns>時刻に合わせたエフェクト情報</returns>
        public BaseTextProperty getProperty(long time)
        {
            // Only the lightCopy is taken under the lock. The parameters are evaluated afterwards,
            // so the caller gets an object it can change without affecting the element.
            BaseTextProperty property = null;
            this.EnterLock();
            try
            {
                property = this.textProperty.lightCopy();
            }
            finally
            {
                this.ExitLock();
            }

            // エフェクト情報をパラメータから更新
			ParamDouble textDispAnimeParam = findParam(TextSourceElement.CharCodeTextDispAnime) as ParamDouble;
			if (textDispAnimeParam != null)
			{
				// The animated value is truncated, so 12.9 reveals 12 characters.
				property.textDispCount = (int)textDispAnimeParam.GetValue(time);
			}
			else
			{
				// Without the parameter, the count is the fixed constant 100 rather than the text
				// length.
				property.textDispCount = TextDispAnimeMaxValue;
			}
            ParamDouble scrollSpeedParam = findParam(CharCodeScrollSpeed) as ParamDouble;
            if (scrollSpeedParam != null)
            {
                property.scrollSpeedRate = scrollSpeedParam.GetValue(time) / ScrollSpeedDefaultValue;
            }
            else
            {
                // This evaluates to a rate of 1.0.
                property.scrollSpeedRate = ScrollSpeedDefaultValue / ScrollSpeedDefaultValue;
            }
            return property;
        }
        /// <summary>
        /// デザイン用
        /// </summary>
        /// <returns>時刻0のエフェクト情報</returns>
        public BaseTextProperty getProperty()
        {
            return this.getProperty(0);
        }
		/// <summary>
		/// Copies the listed fields into the existing property object. Fields not listed, such as
		/// document and isStaffRollMode, keep their current values.
		/// </summary>
		public void setProperty(BaseTextProperty set_property)
		{
			this.EnterLock();
			try
			{
				BaseTextProperty setting = this.textProperty;
				setting.resolutionWidth	= set_property.resolutionWidth;
				setting.resolutionHeight = set_property.resolutionHeight;
				setting.width = set_property.width;
				setting.height = set_property.height;
				setting.serializedDocument = set_property.serializedDocument;
				setting.serializedBlocks = set_property.serializedBlocks;
				setting.restrictRendering = set_property.restrictRendering;
				setting.dropShadowType = set_property.dropShadowType;
				setting.dropShadowColor = set_property.dropShadowColor;
				setting.dropShadowBitmapEffect = set_property.dropShadowBitmapEffect;
				setting.curbingType = set_property.curbingType;
				setting.curbingInsideColor = set_property.curbingInsideColor;
				setting.curbingOutsideColor = set_property.curbingOutsideColor;
				setting.isVertical = set_property.isVertical;
				setting.backgroundColor = set_property.backgroundColor;

                // Width and height are capped at 2048. Debug.Assert flags the case only in debug
                // builds, while release builds clamp silently, and set_property itself is left
                // unchanged.
                if (2048 < this.textProperty.width)
                {
                    Debug.Assert(false);
                    this.textProperty.width = 2048;
                }
                if (2048 < this.textProperty.height)
                {
                    Debug.Assert(false);
					this.textProperty.height = 2048;
                }
				this.Width = this.textProperty.width;
				this.Height = this.textProperty.height;
			}
			finally
			{
				this.ExitLock();
			}
		}
		#endregion
		/// <summary>
		/// This resets the document to the placeholder for the given resolution. A staff roll fills
		/// the whole frame, while other modes are sized to the measured text.
		/// </summary>
		public void initialize(int width, int height, [MarshalAs(UnmanagedType.U1)] bool is_staffRoll)
		{
			this.textProperty.resolutionWidth = width;
			this.textProperty.resolutionHeight = height;
			this.textProperty.isStaffRollMode = is_staffRoll;
			this.textProperty.document = InitializeFlowDocument(this.textProperty.resolutionWidth, this.textProperty.resolutionHeight);

			if (this.textProperty.isStaffRollMode == false)
			{
				// getTextArea takes the lock itself, and initialize does not hold it here.
				Rect rect = this.getTextArea((double)width, (double)height, 
				this.textProperty.resolutionWidth, this.textProperty.resolutionHeight,
				this.textProperty.isVertical);
				this.textProperty.width = (int)rect.Width;
				this.textProperty.height = (int)rect.Height;
				
			}
			else
			{
				this.textProperty.width = width;
				this.textProperty.height = height;
			}
			
			#region テキスト設定
			// Centering is applied after the area was measured, so the measurement saw each
			// paragraph's earlier alignment.
			foreach (Block block_item in textProperty.document.Blocks)
			{
				Paragraph p = block_item as Paragraph;
				if (p != null)
				{
					p.TextAlignment = System.Windows.TextAlignment.Center;
				}
			}
			Debug.Assert(this.textProperty.document != null);
				// Serialization runs after the alignment change so that the stored form includes
				// the centering.
				this.textProperty.serializeFlowDocument();
				this.textProperty.serializeFlowDocumentBlocks();
			#endregion

            this.Width = textProperty.width;
            this.Height = textProperty.height;

			ParamDouble textDispAnimeParam = this.findParam(TextSourceElement.CharCodeTextDispAnime) as ParamDouble;
			Debug.Assert(textDispAnimeParam != null);
			// This is the same length cap as in setLoadedTextProperty: an empty text gives a
			// maximum of MinValue + 1.
			double new_Value = (double)FlowDocumentHelper.GetText(this.textProperty.document).Length;
			if ((new_Value - textDispAnimeParam.MinValue) <= 0)
            {
				new_Value = textDispAnimeParam.MinValue + 1;
            }
			textDispAnimeParam.resetLimitValue(textDispAnimeParam.MinValue, new_Value);
		}
        #endregion

		#region 再描画回数管理
		/// <summary>
		/// Repeated requests only raise the count. dequeueRequestRendering sets it back to zero, so
		/// any number of pending requests are cleared by one dequeue.
		/// </summary>
		private int requestRenderingCount;
		public void enqueueRequestRendering()
		{
			this.EnterLock();
			try
			{
				this.requestRenderingCount += 1;
			}
			finally
			{
				this.ExitLock();
			}
		}
		/// <summary>
        /// 再描画リクエストがされているならtrue
        /// </summary>
        /// <returns>再描画リクエストがされているならtrue</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool checkRequestRendering()
        {
            this.EnterLock();
            bool result;
            try
            {
                result = (0 < this.requestRenderingCount);
            }
            finally
            {
                this.ExitLock();
            }
            return result;
        }

        public void dequeueRequestRendering()
        {
            this.EnterLock();
            try
            {
                this.requestRenderingCount = 0;
            }
            finally
            {
                this.ExitLock();
            }
        }
        #endregion

        #region エリア
        /// <summary>
        /// Starts from the given size and lays out the document blocks inside the safe padding. The
        /// farthest right and bottom geometry edges, rounded, replace each dimension, and the right
        /// and bottom safe padding and the right and bottom Margin are then added.
        /// </summary>
        public Rect getTextArea(double width
            , double height
            , double resolution_w
            , double resolution_h
            , [MarshalAs(UnmanagedType.U1)] bool is_vertical)
        {
            this.EnterLock();
            Rect result;
            try
            {
                Rect text_area = new Rect(0.0, 0.0, width, height);
				
				{
                    List<Block> document_blocks = this.textProperty.document.Blocks.ToList();
					System.Windows.Thickness safeRange = BaseTextProperty.GetSafePadding(resolution_w, resolution_h);
                    List<FlowDocumentHelper.DrawFormattedTextGeometryInfo> infoSet = FlowDocumentHelper.GetFormattedTextGeometrySet(
                        document_blocks
                        , Engine.CultureInfo
						, width
						, height
                        , safeRange
                        , is_vertical
                        );
					int geometry_height = 0;
					int geometry_width = 0;
                    if (infoSet != null)
                    {
                        foreach (FlowDocumentHelper.DrawFormattedTextGeometryInfo drawInfo_item in infoSet)
                        {
                            Geometry geometry = drawInfo_item.geometry;
                            // The +0.5 before the int cast rounds half up for positive bounds, so
                            // a right edge of 200.4 becomes 200 and 200.5 becomes 201.
                            geometry_width = Math.Max(geometry_width, ((int)((geometry.Bounds.Right + 0.5))));
                            geometry_height = Math.Max(geometry_height, ((int)((geometry.Bounds.Bottom + 0.5))));
                        }
                        #region サイズ決定
                        if (0 < geometry_width)
                        {
							// Worked example: a geometry width of 200 plus a safe right padding of
							// 10 gives 210, and the right margin of 7 then makes 217.
							text_area.Width = (int)(safeRange.Right + 0.5) + geometry_width;
                        }
                        if (0 < geometry_height)
                        {
                            text_area.Height = (int)(safeRange.Bottom + 0.5) + geometry_height;
                        }
							Thickness textMargin = TextSourceElement.Margin;
							// The margin is added even when no geometry was found, in which case
							// it lands on the caller's original width or height.
							if (0.0 < text_area.Width)
							{
								int margin = (int)(textMargin.Right + 0.5);
								text_area.Width += margin;
							}
							if (0.0 < text_area.Height)
							{
								int margin = (int)(textMargin.Bottom + 0.5);
								text_area.Height += margin;
							}
                        #endregion
                    }
                }
                // If layout returned null, the caller's width and height come back unchanged, with
                // no padding or margin.
                result = text_area;
            }
            finally
            {
                this.ExitLock();
            }
            return result;
        }
		
		#endregion

		/// <summary>
		/// This static field is shared by every element, and only its Right and Bottom values feed
		/// into getTextArea.
		/// </summary>
		public static Thickness Margin = new Thickness(7.0, 3.0, 7.0, 3.0);
        #endregion
		

		public abstract void initMediaInfo();

    }

    /// <summary>
    /// Saves and restores the process-wide default font family and point size in BaseTextProperty.
    /// </summary>
    public sealed class TextPropertyManager
    {
		static string IDNode { get { return "TextProperties"; } }
        static string IDFontFamily { get { return "FontFamily"; } }
        static string IDFontPoint { get { return "FontPoint"; } }

        public static void Save(ProjectWriter writer)
        {
            writer.beginNode(IDNode);
                // The family is stored by its Source name, which Load compares against the
                // installed fonts.
                writer.writeAttribute(IDFontFamily, BaseTextProperty.DefaultFontFamily.Source);
                writer.writeAttribute(IDFontPoint, BaseTextProperty.DefaultFontPoint.ToString());
            writer.endNode();
        }
        public static void Load(XmlReader reader)
        {
            // Nothing happens unless the reader is positioned on a TextProperties element.
            if (reader.Name == IDNode && XmlNodeType.Element == reader.NodeType)
            {
                string fontFamily = reader.GetAttribute(IDFontFamily);
                if (null != fontFamily)
                {
                    // Only an exact Source match with an installed system font replaces the
                    // default, and any other name keeps the current family.
                    foreach (System.Windows.Media.FontFamily fontFamily_item in Fonts.SystemFontFamilies)
                    {
                        if (fontFamily_item.Source == fontFamily)
                        {
                            BaseTextProperty.DefaultFontFamily = fontFamily_item;
                            break;
                        }
                    }
                }

                string fontPoint = reader.GetAttribute(IDFontPoint);
                if (null != fontPoint)
                {
                    double point = BaseTextProperty.DefaultFontPoint;
                    // The text is written with ToString and parsed with TryParse, both using the
                    // current culture. If parsing fails, the default point size is left as it was.
                    if (double.TryParse(fontPoint, out point))
                    {
                        BaseTextProperty.DefaultFontPoint = point;
                    }
                }
            }
        }
    }
}
