/*
 * Holds the motion parameters for an element: anchor point, scale, translation, rotation, two flip
 * check boxes and a 640x480 baseline size. The constructor creates each parameter with its
 * defaults and UI settings. deepCopy starts from a fresh default instance and replaces every
 * parameter with a deep copy. setValue writes another instance's values into this instance's
 * existing parameter objects. HasSameValue compares the six parameters in turn and stops at the
 * first difference.
 */
namespace melvimex
{
/**
    モーション情報
*/
public class TransformParam : IDeepCopyable
{
    /// <value>アンカーポイント</value>
    public ParamVector2 anchorPoint;
    /// <value>拡大率</value>
    public ParamDouble scale;
    /// <value>移動量</value>
    public ParamVector2 translate;
    /// <value>回転角度</value>
    public ParamDouble rotate;
    /// <value>上下反転</value>
    public ParamCheckBox verticalFlip;
    /// <value>左右反転</value>
    public ParamCheckBox horizontalFlip;

    /// <value>基準画像幅</value>
    public double baselineWidth;
    /// <value>基準画像高さ</value>
    public double baselineHeight;

    /// <value>名前</value>
    public static readonly string TextTransform = MessageTable.get("textParamTransformTitle2");
    /// <value>名前</value>
    public static readonly string TextTransformButton = MessageTable.get("textTransform");
    /// <value>名前</value>
    public static readonly string TextScale = MessageTable.get("textParamTransformScale");
    /// <value>名前</value>
    public static readonly string TextTranslate = MessageTable.get("textParamTransformTranslate2");
    /// <value>名前</value>
    public static readonly string TextRotate = MessageTable.get("textParamTransformRotate");
    /// <value>名前</value>
    public static readonly string TextVerticalFlip = MessageTable.get("textParamTransformVerticalFlip");
    /// <value>名前</value>
    public static readonly string TextHorizontalFlip = MessageTable.get("textParamTransformHorizontalFlip");
    /// <value>名前</value>
    public static readonly string TextAnchorPoint = MessageTable.get("textParamTransformAnchorPoint2");
    /// <value>名前</value>
    public static readonly string CharCodeScale = "Scale";
    /// <value>名前</value>
    public static readonly string CharCodeTranslate = "Translate";
    /// <value>名前</value>
    public static readonly string CharCodeRotate = "Rotate";
    /// <value>名前</value>
    public static readonly string CharCodeVerticalFlip = "VerticalFlip";
    /// <value>名前</value>
    public static readonly string CharCodeHorizontalFlip = "HorizontalFlip";

    /**
        コンストラクタ
    */
    /// <summary>コンストラクタ</summary>
    public TransformParam() {
        // The locals shadow the fields. Each chained assignment stores the new object in both the
        // field and the local, so the setup lines below configure the object the field holds.
        ParamCheckBox verticalFlip, horizontalFlip;

        ParamVector2 anchorPoint = this.anchorPoint
        = new ParamVector2(TextAnchorPoint, "AnchorPoint", 320, 240);
        anchorPoint.GroupName = TextTransform;
        anchorPoint.AnimationIsEnable = true;
        anchorPoint.IsExpanded = false;

        ParamDouble scale = this.scale
        = new ParamDouble(TextScale, "Scale", double.MaxValue, 0.0, 1.0);
        scale.GroupName = TextTransform;
        scale.AnimationIsEnable = true;
        scale.uiType = ParamDouble.UIType.InputNumber;
        scale.IsExpanded = false;

        ParamVector2 translate = this.translate
        = new ParamVector2(TextTranslate, "Translate", 320, 240);
        translate.GroupName = TextTransform;
        translate.AnimationIsEnable = true;
        translate.IsExpanded = false;

        ParamDouble rotate = this.rotate
        = new ParamDouble(TextRotate, "Rotate", double.MaxValue, double.MinValue, 0.0);
        rotate.GroupName = TextTransform;
        rotate.AnimationIsEnable = true;
        rotate.uiType = ParamDouble.UIType.InputNumber;
        rotate.IsExpanded = false;

        verticalFlip = this.verticalFlip
        = new ParamCheckBox(TextVerticalFlip, "VerticalFlip", false, "");
        verticalFlip.IsExpanded = false;

        horizontalFlip = this.horizontalFlip
        = new ParamCheckBox(TextHorizontalFlip, "HorizontalFlip", false, "");
        horizontalFlip.IsExpanded = false;

        baselineWidth = 640;
        baselineHeight = 480;
    }

    /// <summary>オブジェクトのフルコピー</summary>
    public virtual object deepCopy() {
        // The fresh instance already holds default parameters; each one is replaced, so the copy
        // shares no parameter objects with the original.
        TransformParam p = new TransformParam();
        p.anchorPoint = (ParamVector2)anchorPoint.deepCopy();
        p.scale = (ParamDouble)scale.deepCopy();
        p.translate = (ParamVector2)translate.deepCopy();
        p.rotate = (ParamDouble)rotate.deepCopy();
        p.verticalFlip = (ParamCheckBox)verticalFlip.deepCopy();
        p.horizontalFlip = (ParamCheckBox)horizontalFlip.deepCopy();
        p.baselineHeight = baselineHeight;
        p.baselineWidth = baselineWidth;
        return p;
    }

	/// <summary>値のセット</summary>
	public virtual void setValue(TransformParam val) {
        // Values are written into the existing objects, so references others hold to these
        // parameters stay valid. The baseline width and height are not copied here, unlike in
        // deepCopy.
        anchorPoint.setValue(val.anchorPoint);
        scale.setValue(val.scale);
        translate.setValue(val.translate);
        rotate.setValue(val.rotate);
        verticalFlip.setValue(val.verticalFlip);
        horizontalFlip.setValue(val.horizontalFlip);
    }

    /// <summary>パラメーターが同じかどうかの確認</summary>
    public bool HasSameValue(TransformParam target) {
		// The baseline size is not compared, so two instances that differ only in baseline size
		// count as the same.
		if(!anchorPoint.HasSameValue(target.anchorPoint)) return false;
		if(!scale.HasSameValue(target.scale)) return false;
		if(!translate.HasSameValue(target.translate)) return false;
		if(!rotate.HasSameValue(target.rotate)) return false;
		if(!verticalFlip.HasSameValue(target.verticalFlip)) return false;
		if(!horizontalFlip.HasSameValue(target.horizontalFlip)) return false;
        return true;
    }

}
}
