/*
 * Holds the settings for one text layer: its pixel size and resolution, the FlowDocument and its
 * XAML string form, a drop shadow, a two-layer outline (curbing), and flags for vertical text and
 * staff-roll mode. It also does the scaling math that turns point sizes, outline widths, padding
 * and shadow depths into pixels in proportion to the resolution's diagonal. save and deepCopy read
 * serializedDocument, not the live document, so serializeFlowDocument must run after the document
 * changes. setLoadedTextProperty takes values that are already typed, and save writes strings
 * under the same ID keys. The frozen DropShadowBitmapEffect is rebuilt on the WPF dispatcher
 * thread by deepCopy, by setLoadedTextProperty and by makeDropShadowBitmapEffect.
 */
using System.Windows.Media;
using System;
using System.Collections.Generic;

namespace melvimex {
    public sealed class BaseTextProperty
    {
        /// <summary>
        /// Three depths times three directions, plus None. makeDropShadowEffect maps each value to
        /// a softness, an angle and a depth, and None gives no effect.
        /// </summary>
        public enum DropShadowType
        {
            None,
            ShallowRight,
            ShallowCenter,
            ShallowLeft,
            MediumRight,
            MediumCenter,
            MediumLeft,
            DeepRight,
            DeepCenter,
            DeepLeft,
        }

        /// <summary>
        /// Each value pairs an inside width with an outside width. GetCurbingThickness turns a
        /// value into two pixel widths, and None gives 0 for both.
        /// </summary>
        public enum CurbingType
        {
            None,
            InsideThinOutsideNone,
            InsideMediumOutsideNone,
            InsideThickOutsideNone,
            InsideThinOutsideThin,
            InsideMediumOutsideThin,
            InsideThickOutsideThin,
            InsideThinOutsideMedium,
            InsideMediumOutsideMedium,
            InsideThickOutsideMedium,
            InsideThinOutsideThick,
            InsideMediumOutsideThick,
            InsideThickOutsideThick,
        }

        // コード書き変えの際は、プロジェクトの保存、読み込みのキーの設定を気を付ける事。
        public static int DefaultWidth = 1280;
        public static int DefaultHeight = 720;

        /// <summary>
        /// The resolution that every scaling helper reads, because its diagonal sets the font,
        /// outline, padding and shadow scale. The fields are doubles, but setLoadedTextProperty
        /// fills them from boxed int values.
        /// </summary>
        public double resolutionWidth;
        public double resolutionHeight;
        /// <summary>
        /// The pixel size is saved and loaded separately from the resolution, and nothing in this
        /// class derives one from the other.
        /// </summary>
        public int width;
        public int height;
        /// <summary>
        /// lightCopy shares this document, while deepCopy builds a new one from serializedDocument.
        /// </summary>
        public System.Windows.Documents.FlowDocument document;
        /// <summary>
        /// The XAML text of document, refreshed only by serializeFlowDocument. save and deepCopy
        /// read this string, so it is out of date until that method runs.
        /// </summary>
        public string serializedDocument;       // 行間挿入続行のため。
        /// <summary>
        /// Filled by FlowDocumentHelper.ConvertXamlWriterFormats. MemberwiseClone copies only the
        /// list reference, so copies made by either copy method share one list.
        /// </summary>
        public List<string> serializedBlocks;
        /// <summary>
        /// deepCopy sets this to false on the copy; nothing else in this class reads it.
        /// </summary>
        public bool restrictRendering;

        /// <summary>
        /// The reference diagonal, sqrt(210² + 148²) ≈ 256.91. GetSafePadding and
        /// makeDropShadowEffect scale by a resolution's diagonal divided by this value.
        /// </summary>
        static double referenceCrossLine = Math.Sqrt(Math.Pow(210, 2) + Math.Pow(148, 2));
        /// <summary>
        /// About 256.91 / 25.4 ≈ 10.115. Dividing a resolution's diagonal by it gives the factor
        /// that the font-size conversions start from.
        /// </summary>
        static double referencePixelPerCmDiagonally = referenceCrossLine / 25.4;
        /// <summary>
        /// One seventy-second, which turns the factor above into pixels per point.
        /// </summary>
        static double referencePixelPerPointFactor = 1 / 72.0;

        // Font
        public static FontFamily DefaultFontFamily;
        public static string DefaultFontFamilyNameJP = "MS PMincho";
        public static string DefaultFontFamilyNameEN = "Times New Roman";
        /// <summary>
        /// The default size in points, before GetFontSizeFromPoint converts it to pixels; 24 pt at
        /// 1280x720 comes to about 48.4 px.
        /// </summary>
        public static double DefaultFontPoint = 24;
        public static double DefaultLineSpacePoint = 3;

        // ドロップシャドー
        public DropShadowType dropShadowType;
        public Color dropShadowColor;
        /// <summary>
        /// Built from dropShadowType, dropShadowColor and the resolution diagonal, then frozen; it
        /// is null when the type is None. save does not write it, so it is rebuilt after a load or
        /// a deepCopy.
        /// </summary>
        public System.Windows.Media.Effects.DropShadowBitmapEffect dropShadowBitmapEffect;

        // 文字縁
        public CurbingType curbingType;
        public Color curbingInsideColor;
        public Color curbingOutsideColor;

        public bool isVertical;
        public int textDispCount;

        /// <summary>
        /// These keys are shared by save and setLoadedTextProperty. Renaming one makes existing
        /// projects load without that value, because missing keys are skipped silently.
        /// </summary>
        public static String IDWidth { get { return "Width"; } }
        public static String IDHeight { get { return "Height"; } }
        public static String IDResolutionWidth { get { return "ResolutionWidth"; } }
        public static String IDResolutionHeight { get { return "ResolutionHeight"; } }
        public static String IDDocument { get { return "Document"; } }
        public static String IDDropShadowType { get { return "DropShadowType"; } }
        public static String IDDropShadowColor { get { return "DropShadowColor"; } }
        public static String IDCurbingType { get { return "CurbingType"; } }
        public static String IDCurbingInsideColor { get { return "CurbingInsideColor"; } }
        public static String IDCurbingOutsideColor { get { return "CurbingOutsideColor"; } }
        public static String IDIsVertical { get { return "IsVertical"; } }
        public static String IDIsStaffRollMode { get { return "IsStaffRollMode"; } }
        public static String IDStaffRollStyle { get { return "StaffRollStyle"; } }
        public static String IDBackgroundColor { get { return "BackgroundColor"; } }

        // エンドロール
        public bool isStaffRollMode;
        /// <summary>
        /// save does not write this and loading does not read it, so it is kept only through the
        /// copy methods.
        /// </summary>
        public double scrollSpeedRate;

        // 背景色
        public Color backgroundColor;

        /// <summary>
        /// A shallow MemberwiseClone. The copy shares document, serializedBlocks and the effect
        /// object with this instance, so an edit to the document shows in both.
        /// </summary>
        public BaseTextProperty lightCopy()
        {
            return (BaseTextProperty)this.MemberwiseClone();
        }

        public BaseTextProperty deepCopy()
        {
            // Clones every field, then gives the copy its own document, parsed from
            // serializedDocument, and its own frozen shadow. If serializeFlowDocument was not
            // called after the last edit, the copy shows the older text.
            BaseTextProperty newTextProperty = this.MemberwiseClone() as BaseTextProperty;
            if (newTextProperty == null) return null;
            newTextProperty.document = FlowDocumentHelper.ParseXamlReaderFormat(serializedDocument);
            // Invoke is synchronous, so the effect is in place before the copy is returned.
            // Building it on the dispatcher thread and then freezing it lets other threads use it.
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                    delegate(object arg)
                    {
                        BaseTextProperty baseTextProperty = arg as BaseTextProperty;
                        if (baseTextProperty == null) return null;

                        // The resolution's diagonal; 1280x720 gives about 1468.6, which
                        // makeDropShadowEffect then divides by the reference diagonal.
                        double length = Math.Sqrt(Math.Pow(baseTextProperty.resolutionHeight, 2) + Math.Pow(baseTextProperty.resolutionWidth, 2));
                        System.Windows.Media.Effects.DropShadowBitmapEffect drop_shadow = makeDropShadowEffect(baseTextProperty.dropShadowType, baseTextProperty.dropShadowColor, length);
                        baseTextProperty.dropShadowBitmapEffect = drop_shadow;
                        if (drop_shadow != null) drop_shadow.Freeze();

                        return null;
                    }
                ),
                newTextProperty);
            // The copy is returned with rendering unrestricted, whatever value the source held.
            newTextProperty.restrictRendering = false;
            return newTextProperty;
        }
        // 行間挿入続行のため。
        public void serializeFlowDocument(){
            // Call this after every change to document and before save or deepCopy, because both
            // of them use only this string.
            serializedDocument = FlowDocumentHelper.ConvertXamlWriterFormat(document);
        }

        // 行間挿入
        public void serializeFlowDocumentBlocks()
        {
            // The whole list is replaced on each call, not updated in place, so lists already
            // shared through MemberwiseClone keep the old contents.
            serializedBlocks = FlowDocumentHelper.ConvertXamlWriterFormats(document);
        }

        /// <summary>
        /// 基準、解像度においてのフォントサイズ（長さ）を算出する
        /// フォントサイズ（長さ）はポイントを元に決まる
        /// </summary>
        /// <param name="resolution_w"></param>
        /// <param name="resolution_h"></param>
        /// <param name="point"></param>
        /// <returns>フォントポイント　1/72</returns>
        /// 文字数は無視している。
        public static double GetFontSizeFromPoint(double resolution_w, double resolution_h, double point)
        {
            // Pixels per point grow linearly with the diagonal. For 1280x720 the diagonal is about
            // 1468.6, pixel_per_cm ≈ 1468.6 / 10.115 ≈ 145.2 and pixel_per_point ≈ 2.017, so 24 pt
            // gives about 48.4 px.
            double cross_line_length = Math.Sqrt(Math.Pow(resolution_w, 2) + Math.Pow(resolution_h, 2));
            double pixel_per_cm = cross_line_length / referencePixelPerCmDiagonally;
            double pixel_per_point = referencePixelPerPointFactor * pixel_per_cm;

            return pixel_per_point * point;
        }

        /// <summary>
        /// フォントポイント　1/72
        /// </summary>
        /// <param name="font_size"></param>
        /// <param name="point"></param>
        public static double GetFontPointFromSize(double resolution_w, double resolution_h, double size)
        {
            // The inverse of GetFontSizeFromPoint: 48.4 px at 1280x720 gives back about 24 pt. A
            // 0x0 resolution makes the divisor zero, so the double result is Infinity or NaN
            // rather than an exception.
            double cross_line_length = Math.Sqrt(Math.Pow(resolution_w, 2) + Math.Pow(resolution_h, 2));
            double pixel_per_cm = cross_line_length / referencePixelPerCmDiagonally;
            double pixel_per_point = referencePixelPerPointFactor * pixel_per_cm;

            return size / pixel_per_point;
        }

        /// <summary>
        /// 文字縁のピクセルの大きさを算出。
        /// </summary>
        /// <param name="text_property"></param>
        /// <returns></returns>
        public static void GetCurbingThickness(BaseTextProperty.CurbingType type, double base_size, double fontsize, out double insideThickness, out double outsideThickness)
        {
            outsideThickness = 0;
            insideThickness = 0;

            // The widths scale with the font size relative to base_size. For example, fontsize 48
            // over base 24 gives a rate of 2 and widths of 9, 19.5 and 30 px. A base_size of zero
            // turns every width into Infinity or NaN.
            double fontsize_rate = fontsize / base_size;
            double thin_thickness = fontsize_rate * 4.5;
            double medium_thickness = fontsize_rate * 9.75;
            double thick_thickness = fontsize_rate * 15;
                
            // None, and any value not listed, leaves both outputs at the 0 set above.
            switch (type)
            {
                case BaseTextProperty.CurbingType.InsideThinOutsideNone:
                    insideThickness = thin_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideMediumOutsideNone:
                    insideThickness = medium_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideThickOutsideNone:
                    insideThickness = thick_thickness;
                    break;

                case BaseTextProperty.CurbingType.InsideThinOutsideThin:
                    insideThickness = thin_thickness;
                    outsideThickness = thin_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideMediumOutsideThin:
                    insideThickness = medium_thickness;
                    outsideThickness = thin_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideThickOutsideThin:
                    insideThickness = thick_thickness;
                    outsideThickness = thin_thickness;
                    break;

                case BaseTextProperty.CurbingType.InsideThinOutsideMedium:
                    insideThickness = thin_thickness;
                    outsideThickness = medium_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideMediumOutsideMedium:
                    insideThickness = medium_thickness;
                    outsideThickness = medium_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideThickOutsideMedium:
                    insideThickness = thick_thickness;
                    outsideThickness = medium_thickness;
                    break;

                case BaseTextProperty.CurbingType.InsideThinOutsideThick:
                    insideThickness = thin_thickness;
                    outsideThickness = thick_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideMediumOutsideThick:
                    insideThickness = medium_thickness;
                    outsideThickness = thick_thickness;
                    break;
                case BaseTextProperty.CurbingType.InsideThickOutsideThick:
                    insideThickness = thick_thickness;
                    outsideThickness = thick_thickness;
                    break;
            }
        }

        public static System.Windows.Thickness GetSafePadding(double resolution_w, double resolution_h)
        {
            // A fixed 8 px margin on each side, scaled by the diagonal ratio. At 1280x720 the
            // ratio is 1468.6 / 256.91 ≈ 5.72, which gives about 45.7 px per side.
            double cross_line_length = Math.Sqrt(Math.Pow(resolution_w, 2) + Math.Pow(resolution_h, 2));
            double length_rate = cross_line_length / referenceCrossLine;

            System.Windows.Thickness padding = new System.Windows.Thickness(8, 8, 8, 8);
            padding.Left = padding.Left * length_rate;
            padding.Right = padding.Right * length_rate;
            padding.Top = padding.Top * length_rate;
            padding.Bottom = padding.Bottom * length_rate;

            return padding;
        }

        // 参考文献 ドロップシャドー
        // 距離、ぼけの度合いを調節するには BaseTextProperty 内 dropshadowtype を使う。
        // http://msdn.microsoft.com/ja-jp/library/system.windows.media.effects.dropshadoweffect.shadowdepth.aspx
        public void makeDropShadowBitmapEffect()
        {
            // Rebuilds this instance's effect synchronously on the dispatcher thread. Call it
            // after setting dropShadowType, dropShadowColor or the resolution directly, because
            // nothing else in this class reacts to those fields.
            System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                    delegate(object arg)
                    {
                        BaseTextProperty baseTextProperty = arg as BaseTextProperty;
                        if (baseTextProperty == null) return null;

                        System.Windows.Media.Effects.DropShadowBitmapEffect drop_shadow;
                        double length = Math.Sqrt(Math.Pow(baseTextProperty.resolutionHeight, 2) + Math.Pow(baseTextProperty.resolutionWidth, 2));
                        drop_shadow = makeDropShadowEffect(baseTextProperty.dropShadowType, baseTextProperty.dropShadowColor, length);

                        baseTextProperty.dropShadowBitmapEffect = drop_shadow;
                        if (drop_shadow != null) drop_shadow.Freeze();

                        return null;
                    }
                ),
                this);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="writer"></param>
        public void save(ProjectWriter writer)
        {
            // Every value is written as a string. Colours go through ColorConverter and enums are
            // written as their names. serializedDocument is written as it stands, while
            // scrollSpeedRate, textDispCount and serializedBlocks are not written.
            ColorConverter color_converter = new ColorConverter();
            writer.writeAttribute(BaseTextProperty.IDResolutionWidth, this.resolutionWidth.ToString());
            writer.writeAttribute(BaseTextProperty.IDResolutionHeight, this.resolutionHeight.ToString());
            writer.writeAttribute(BaseTextProperty.IDWidth, this.width.ToString());
            writer.writeAttribute(BaseTextProperty.IDHeight, this.height.ToString());
            writer.writeAttribute(BaseTextProperty.IDDocument, this.serializedDocument);
            writer.writeAttribute(BaseTextProperty.IDDropShadowType, this.dropShadowType.ToString());
            writer.writeAttribute(BaseTextProperty.IDDropShadowColor, color_converter.ConvertToString(this.dropShadowColor));
            writer.writeAttribute(BaseTextProperty.IDCurbingType, this.curbingType.ToString());
            writer.writeAttribute(BaseTextProperty.IDCurbingInsideColor, color_converter.ConvertToString(this.curbingInsideColor));
            writer.writeAttribute(BaseTextProperty.IDCurbingOutsideColor, color_converter.ConvertToString(this.curbingOutsideColor));
            writer.writeAttribute(BaseTextProperty.IDIsVertical, this.isVertical.ToString());
            writer.writeAttribute(BaseTextProperty.IDIsStaffRollMode, this.isStaffRollMode.ToString());
            writer.writeAttribute(BaseTextProperty.IDBackgroundColor, color_converter.ConvertToString(this.backgroundColor));
        }

        /// <summary>
        /// ドロップシャドーの作成
        /// </summary>
        /// <param name="shadow_type"></param>
        /// <param name="shadow_color"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static System.Windows.Media.Effects.DropShadowBitmapEffect makeDropShadowEffect(BaseTextProperty.DropShadowType shadow_type, Color shadow_color, double length)
        {
            System.Windows.Media.Effects.DropShadowBitmapEffect drop_shadow;
            drop_shadow = new System.Windows.Media.Effects.DropShadowBitmapEffect();
            drop_shadow.Color = shadow_color;

            // Depth scales with the diagonal ratio. At 1280x720 the ratio is about 5.72, giving
            // 4.29, 7.15 and 10.0 for the factors 0.75, 1.25 and 1.75. The Shallow types take
            // 0.75, the Medium types 1.25 and the Deep types 1.75.
            double medium_distance = (length / referenceCrossLine) * 0.75;
            double shallow_distance = (length / referenceCrossLine) * 1.25;
            double deep_distance = (length / referenceCrossLine) * 1.75;
            // Each type sets Softness (0.15, or 0.2 for the Deep types) and Direction in degrees:
            // 225, 270 or 315 for the Right, Center and Left variants. None discards the effect
            // and returns null, so callers check for null before calling Freeze.
            switch (shadow_type)
            {
                case BaseTextProperty.DropShadowType.None:
                    drop_shadow = null;
                    break;

                // Shallow Right
                case BaseTextProperty.DropShadowType.ShallowRight:
                    drop_shadow.Softness = 0.15;
                    drop_shadow.Direction = 225;
                    drop_shadow.ShadowDepth = medium_distance;
                    break;
                // Shallow Center (Bottom)
                case BaseTextProperty.DropShadowType.ShallowCenter:
                    drop_shadow.Softness = 0.15;
                    drop_shadow.Direction = 270;
                    drop_shadow.ShadowDepth = medium_distance;
                    break;
                // Shallow Left
                case BaseTextProperty.DropShadowType.ShallowLeft:
                    drop_shadow.Softness = 0.15;
                    drop_shadow.Direction = 315;
                    drop_shadow.ShadowDepth = medium_distance;
                    break;

                // Medium Right
                case BaseTextProperty.DropShadowType.MediumRight:
                    drop_shadow.Softness = 0.15;
                    drop_shadow.Direction = 225;
                    drop_shadow.ShadowDepth = shallow_distance;
                    break;
                // Medium Center (Bottom)
                case BaseTextProperty.DropShadowType.MediumCenter:
                    drop_shadow.Softness = 0.15;
                    drop_shadow.Direction = 270;
                    drop_shadow.ShadowDepth = shallow_distance;
                    break;
                // Medium Left
                case BaseTextProperty.DropShadowType.MediumLeft:
                    drop_shadow.Softness = 0.15;
                    drop_shadow.Direction = 315;
                    drop_shadow.ShadowDepth = shallow_distance;
                    break;

                // Deep Right
                case BaseTextProperty.DropShadowType.DeepRight:
                    drop_shadow.Softness = 0.2;
                    drop_shadow.Direction = 225;
                    drop_shadow.ShadowDepth = deep_distance;
                    break;
                // Deep Center (Bottom)
                case BaseTextProperty.DropShadowType.DeepCenter:
                    drop_shadow.Softness = 0.2;
                    drop_shadow.Direction = 270;
                    drop_shadow.ShadowDepth = deep_distance;
                    break;
                // Deep Left
                case BaseTextProperty.DropShadowType.DeepLeft:
                    drop_shadow.Softness = 0.2;
                    drop_shadow.Direction = 315;
                    drop_shadow.ShadowDepth = deep_distance;
                    break;
            }

            return drop_shadow;
        }
        /// <summary>
        /// ファイルの読み込み
        /// </summary>
        /// <param name="text_property"></param>
        public void setLoadedTextProperty(object text_property)
        {
            // Input that is not a Dictionary<string, object> is ignored. Each value must already
            // be boxed as the exact type cast here (int for the sizes, the enum types, Color,
            // bool, FlowDocument), or the unboxing cast throws InvalidCastException. A missing key
            // leaves its field unchanged.
            Dictionary<string, object> saved_text_property = text_property as Dictionary<string, object>;

            if (saved_text_property != null)
            {
                if (saved_text_property.ContainsKey(BaseTextProperty.IDResolutionWidth))
                    this.resolutionWidth = (int)saved_text_property[BaseTextProperty.IDResolutionWidth];
                if (saved_text_property.ContainsKey(BaseTextProperty.IDResolutionHeight))
                    this.resolutionHeight = (int)saved_text_property[BaseTextProperty.IDResolutionHeight];

                if (saved_text_property.ContainsKey(BaseTextProperty.IDWidth))
                    this.width = (int)saved_text_property[BaseTextProperty.IDWidth];
                if (saved_text_property.ContainsKey(BaseTextProperty.IDHeight))
                    this.height = (int)saved_text_property[BaseTextProperty.IDHeight];

                if (saved_text_property.ContainsKey(BaseTextProperty.IDDocument))
                {
                    // Only a non-null FlowDocument replaces the current one, and
                    // serializedDocument is not refreshed here.
                    System.Windows.Documents.FlowDocument doc = saved_text_property[BaseTextProperty.IDDocument] as System.Windows.Documents.FlowDocument;
                    if (doc != null)
                    {
                        this.document = doc;
                    }
                }

                if (saved_text_property.ContainsKey(BaseTextProperty.IDDropShadowType))
                    this.dropShadowType = (DropShadowType)saved_text_property[BaseTextProperty.IDDropShadowType];
                if (saved_text_property.ContainsKey(BaseTextProperty.IDDropShadowColor))
                    this.dropShadowColor = (Color)saved_text_property[BaseTextProperty.IDDropShadowColor];
                // This runs after the resolution and the shadow type and colour are loaded,
                // because the effect is built from them; moving it earlier would build the effect
                // from the old values.
                System.Windows.Application.Current.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                    delegate(object arg)
                    {
                        double length = Math.Sqrt(Math.Pow(this.resolutionHeight, 2) + Math.Pow(this.resolutionWidth, 2));
                        System.Windows.Media.Effects.DropShadowBitmapEffect drop_shadow = makeDropShadowEffect(this.dropShadowType, this.dropShadowColor, length);
                        this.dropShadowBitmapEffect = drop_shadow;
                        if (drop_shadow != null) drop_shadow.Freeze();
                        return null;
                    }
                ),
                this);
                if (saved_text_property.ContainsKey(BaseTextProperty.IDCurbingType))
                    this.curbingType = (CurbingType)saved_text_property[BaseTextProperty.IDCurbingType];
                if (saved_text_property.ContainsKey(BaseTextProperty.IDCurbingInsideColor))
                    this.curbingInsideColor = (Color)saved_text_property[BaseTextProperty.IDCurbingInsideColor];
                if (saved_text_property.ContainsKey(BaseTextProperty.IDCurbingOutsideColor))
                    this.curbingOutsideColor = (Color)saved_text_property[BaseTextProperty.IDCurbingOutsideColor];

                if (saved_text_property.ContainsKey(BaseTextProperty.IDIsVertical))
                    this.isVertical = (bool)saved_text_property[BaseTextProperty.IDIsVertical];
                if (saved_text_property.ContainsKey(BaseTextProperty.IDIsStaffRollMode))
                    this.isStaffRollMode = (bool)saved_text_property[BaseTextProperty.IDIsStaffRollMode];
                if (saved_text_property.ContainsKey(BaseTextProperty.IDBackgroundColor))
                    this.backgroundColor = (Color)saved_text_property[BaseTextProperty.IDBackgroundColor];
            }
        }
    }
}
