/*
 * Overlays tablet ink strokes onto each video frame. OnCreateInstanceResource queues vertex and
 * texture creation on the thread pool and, outside strict mode, starts a background render thread;
 * isResourceReady later takes over what the pool thread made. Before each frame, onPreDraw hands
 * the schedule to that thread, or renders inline when there is no thread. _makeFrameBitmap
 * rasterizes the strokes with WPF and copies the pixels through a native buffer into a dynamic
 * texture, which OnDraw adds over the input. _lockObject guards the vertices, texture, schedule
 * and thread error shared between threads, and it only exists between OnCreateInstanceResource and
 * OnClearInstanceResource, so draw calls must come in between.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Reflection;
using System.Windows.Ink;

using melvimex;
using Drawing = melvimex.Drawing;

namespace MediaPlugins
{
	///<summary>デジタルインクエフェクト</summary>
	///<remarks>タブレットで書いたストロークをフレームに重ねて描画する</remarks>
	[EffectElementPriorityAttribute(100d)]
	[EffectElementCategoryAttribute(EffectElementCategoryKey.Pen)]
	public sealed class DigitalInkEffect : EffectElement
	{
#region 知らないと使えないメソッドなど
		// ひと通りコンストラクタ
		public DigitalInkEffect()
		{
			// If filling Info or the parameter list throws, the base is disposed before
			// rethrowing, so the half-built effect holds nothing.
			try {
				this.Info.Name = DigitalInkPropertySetting.TextTitle;
				this.Info.Auth = "DravoNia inc.";
				this.Info.DetailInfo = "DigitalInk Effect Plugin";
				this.Info.CharCode = DigitalInkPropertySetting.CharCode;
				this.Info.MajorVersion = 0;
				this.Info.MinorVersion = 1;
				this.Info.BuildVersion = 0;
				this.Info.GroupName = MessageTable.get("textMenuEffect");

				// Fills ParamList from a default property object; deepCopy later replaces the
				// whole list with a copy.
				DigitalInkPropertySetting.createParamList(ParamList, new DigitalInkProperty());
			} catch {
				base.Dispose(true);
				throw;
			}
		}

// 破棄処理
#region Dispose
		protected sealed override void Dispose(bool disposing)
		{
			// Both paths end in clearResourceCore, which stops the render thread and frees the
			// vertices, texture and native buffer; the finally still disposes the base when that
			// throws.
			if (disposing)
			{
				// マネージリソース解放

				try {
					// ネイティブリソースは解放処理必要
					DisposeCore();
				} finally {
					// 基本クラスの破棄処理を呼ぶ
					base.Dispose(true);
				}
			} else {
				// ファイナライザから破棄された時の処理。
				try {
					// ネイティブリソースは解放処理必要
					DisposeCoreSafely();
				} finally {
					// 基本クラスの破棄処理を呼ぶ
					base.Dispose(false);
				}
			}
		}
#endregion
#endregion


#region マルチスレッド処理関連
		// ロックオブジェクト
		private Object _lockObject;

		// ロック開始
		private void LockStart() { System.Threading.Monitor.Enter(_lockObject);}

		// ロック終了
		private void LockEnd() { System.Threading.Monitor.Exit(_lockObject);}

		// 再利用するスレッドごとのビットマップ
		private RenderTargetBitmap _renderTargetBitmap
		{
			// Looks up the bitmap stored under the calling thread's managed id; a thread that
			// never stored one gets null, which _makeFrameBitmap treats like a size mismatch and
			// allocates a new bitmap.
			get
			{
				RenderTargetBitmap ret;
				using (new TimedLock(_dicLockObject))
					_RBDictionary.TryGetValue(System.Threading.Thread.CurrentThread.ManagedThreadId, out ret);
				return ret;
			}
			set
			{
				using (new TimedLock(_dicLockObject))
					_RBDictionary[System.Threading.Thread.CurrentThread.ManagedThreadId] = value;
			}
		}

		// Renderの再描画によるガタツキを抑えるためスレッドの数だけビットマップを確保して
		// 使いまわす
		private readonly Dictionary<int, RenderTargetBitmap> _RBDictionary = new Dictionary<int, RenderTargetBitmap>();
		/// <summary>
		/// A separate lock from _lockObject, so the bitmap cache can be used whether or not the
		/// stroke lock is held; each access goes through a TimedLock that waits without limit.
		/// </summary>
		private readonly Object _dicLockObject = new Object();

		/// <summary>
		/// Drops every thread's cached bitmap when instance resources are cleared.
		/// </summary>
		private void ClearRBDictionary()
		{
			using (new TimedLock(_dicLockObject))
				_RBDictionary.Clear();
		}

		// リソースを生成するスレッド用関数をデリゲートで実装
		private static void CreateResourceThreadFunc(Object state)
		{
			// Runs on a thread-pool thread. HasFailed starts true and is set false only after all
			// three objects exist, so isResourceReady reads true as still pending; an exception
			// leaves it true and stores Error, which isResourceReady rethrows on its own thread.
			var res = (PendingResources)state;
			try {
				res.RectVertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, res.Width, res.Height, false);
				res.FlippedRectVertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, res.Width, res.Height, true);
				res.Texture = new DynamicTexture(res.Width, res.Height, ColorFmt.A8R8G8B8);
				res.IsCreated = true;
				res.HasFailed = false;
			} catch (Exception e) {
				Debug.Print("CreateResourceThreadFunc Error\n"+e.Message);
				Debug.Assert(false);
				res.Error = e;
			}
			// 生成中に解放されていたら作ったものを捨てる
			lock (res) {
				// Checked under lock(res), the same lock clearResourceCore holds while setting
				// IsCanceled, so objects finished after a cancel are disposed here and do not
				// outlive the instance.
				if (res.IsCanceled)
					releasePendingResources(res);
			}
		}

		// 生成中のリソースで作られたものを解放する
		private static void releasePendingResources(PendingResources res)
		{
			// Each field is disposed and then nulled, so the second of the two calls (from
			// clearResourceCore and from the pool thread) finds nothing left to dispose.
			if (res.RectVertex != null) { res.RectVertex.Dispose(); res.RectVertex = null; }
			if (res.FlippedRectVertex != null) { res.FlippedRectVertex.Dispose(); res.FlippedRectVertex = null; }
			if (res.Texture != null) { res.Texture.Dispose(); res.Texture = null; }
		}

		// ラインレンダリングスレッド用関数をデリゲートで実装
		private static void RenderThreadFunc(Object s)
		{
			// The instance comes in as the thread start argument; any other argument ends the
			// thread at once.
			var digInk = s as DigitalInkEffect;
			if (digInk == null)
				return;

			// Polls about every 33 ms until ThreadStop sets _interruptThread; an interrupt during
			// the sleep also breaks the loop.
			while (!digInk._interruptThread) {
				bool newStroke = false;

				// ロックオブジェクトでガードしてストロークのデータを読み込む
				digInk.LockStart();
				try {
					// The schedule stays null until onPreDraw has supplied one, so the thread
					// idles until the first frame is scheduled.
					if (digInk._StrokeRenderSchedule != null && digInk.SourceElement != null) {
						newStroke = digInk._DrawStrokeData(digInk._StrokeRenderSchedule);
					}
				} catch (ThreadInterruptedException) {
					break;
				} catch (Exception e) {
					Debug.DebugAssert(false);
					// Stored instead of thrown so the loop keeps running; onPreDraw rethrows it on
					// the calling thread.
					digInk._threadException = e;
				} finally {
					digInk.LockEnd();
				}

				try {
					// フレームビットマップをアップデート
					if (newStroke) {
						// Rasterizing runs outside the lock so OnDraw is not held up;
						// _makeFrameBitmap takes the lock itself only to swap and upload the
						// texture. Passing false selects the reduced size of at most 1024 pixels
						// per side.
						digInk._makeFrameBitmap(false);
						digInk._renderingCompleted = true;
					}
				} catch (ThreadInterruptedException) {
					break;
				} catch (Exception e) {
					Debug.DebugAssert(false);
					digInk.LockStart();
					try {
						digInk._threadException = e;
					} finally {
						digInk.LockEnd();
					}
				}

				// 次描画するまでのしばしのお別れ
				try {
					// A 33 ms pause gives roughly 30 stroke updates per second.
					System.Threading.Thread.Sleep(33);
				} catch (ThreadInterruptedException) {
					break;
				}
			}
		}
#endregion


#region 内部処理用クラス・構造体
		/////////////////////////////////////////////////////////////////
		/// 生成途中のリソースを持つ専用クラス
		/////////////////////////////////////////////////////////////////
		private class PendingResources
		{
			/// <summary>
			/// Set by clearResourceCore under lock on this object; it tells the pool thread to
			/// dispose whatever it creates afterwards.
			/// </summary>
			public bool IsCanceled;
			// 大きさ
			public int Width;
			public int Height;
			public Vertex RectVertex; // 上から下
			public Vertex FlippedRectVertex; // 下から上
			public Texture Texture;
			/// <summary>
			/// Starts true and stays true until creation succeeds, so it also means creation has
			/// not finished yet.
			/// </summary>
			public bool HasFailed;
			public bool IsCreated;
			public bool IsReleased;
			// 生成に失敗した理由
			public Exception Error;
			// タブレットの描画情報
			public DigitalInkProperty InkProperty;
		}
		#endregion


#region 状態の保存のメソッド
		/// <summary>
		/// このフィルタプラグインで設定できる状態を取得する
		/// </summary>
		/// <returns>
		///  フィルタプラグインが現在保持している状態を表すオブジェクトのディープコピー<br />
		///  フィルタプラグインで設定できる状態がない場合は null
		/// </returns>
		public sealed override object deepCopy()
		{
			// ディープコピーが必要ならする
			DigitalInkEffect res = new DigitalInkEffect();
			// Only the parameters are copied; the new instance has no resources or thread until
			// its own OnCreateInstanceResource runs.
			res.ParamList = this.paramDeepCopy();
			return res;
		}
#endregion

////////////////////////////////////
/// オーバーライドしなければならないメソッド
//////////////////////////////////////
#region 描画用のメソッド群


		// inputに対してoutputに何か描画する。絶対にoutput以外に描画してはならない
		// outputはouput時点で確保された状態だが、0クリアされていない
		// inputはエフェクトの前後関係によって0クリアされていないか、一個前のエフェクトが描画されている場合がある
		// data.isProxyがあればプロクシが要求されている場合がある(データの動的変化、3Dでないなどによる)
		public sealed override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info)
		{
			//引数を設定しているので初期化不要
			var arg = new DrawArg();

			// タブレットから寄せられたデータを書き換えて欲しくないのでロック
			LockStart();
			// Both passes run under _lockObject because the render thread may replace
			// _frameTexture and the vertices in _makeFrameBitmap.
			try {
				// 最初に入力を描画する
				var frameVertex = _flippedRectVertex;
				if(frameVertex != null)
				{
					arg.RenderingTarget = output;
					// Point filtering on the flipped full-frame quad copies the input pixel for
					// pixel.
					arg.TextureFilter = TextureFiltering.Point;
					arg.Vertex = frameVertex;
					arg.Texture0 = input;
					Drawing.Draw(arg);
				}

				// 続けてストロークのテクスチャを加算で上描きする
				var frameTexture = _frameTexture;
				if(frameTexture != null)
				{
					var strokeVertex = _rectVertex;
					if(strokeVertex != null)
					{
						var property = _currentDigitalInkProperty;
						// restrictRendering suppresses only the stroke overlay; the input copy
						// above is still drawn.
						if(property != null && !property.restrictRendering)
						{
							arg.RenderingTarget = output;
							// Linear filtering because the stroke texture may be smaller than the
							// frame (at most 1024 per side) and is stretched over the full-size
							// quad.
							arg.TextureFilter = TextureFiltering.Linear;
							arg.Vertex = strokeVertex;
							arg.destColorOp=DrawArg.DestColorOp.Add;
							arg.Texture0 = frameTexture;
							Drawing.Draw(arg);
						}
					}
				}
			} finally {
				// ロック解除
				LockEnd();
			}
			// Returns true even when resources are not handed over yet and nothing was drawn.
			return true;
		}
#endregion

		#region リソースのコントロール
		// インスタンスリソース生成: 頂点とテクスチャは別スレッドで作り isResourceReady で受け取る
		public sealed override unsafe void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			// A new lock object for each instance-resource lifetime; OnClearInstanceResource sets
			// it to null.
			_lockObject = new Object();
			_frameTextureBuf = NativeMethods.New();
			_renderingCompleted = false;
			var res = new PendingResources();
			res.Width = SourceElement.Width;
			res.Height = SourceElement.Height;
			// Marks creation as pending; the pool thread clears it on success.
			res.HasFailed = true;
			_Resource = res;
			ThreadPool.QueueUserWorkItem(CreateResourceThreadFunc, res);
			InstanceResourceState = ResourceState.Creating;
			// In strict mode no thread is started, and onPreDraw reads and renders strokes inline.
			if (!schd.isStrictMode)
				_initializeThread();
		}

		// インスタンスリソース解放
		public sealed override void OnClearInstanceResource()
		{
			// リソースの解放処理
			clearResourceCore();
			_StrokeRenderSchedule = null;
			_lockObject = null;
		}

		public sealed override bool isResourceReady(DrawSchedule schd)
		{
			// リソースの読み込み中であるなら
			if(InstanceResourceState == ResourceState.Creating)
			{
				// 生成中のリソースがある前提
				Debug.Assert(_Resource != null);

				// Error is checked before HasFailed because a failed creation also leaves
				// HasFailed true; in the other order a failure would look pending forever.
				var res = _Resource;
				// 生成に失敗した理由は呼び出し側のスレッドに投げる
				if (res.Error != null)
					throw res.Error;
				// まだ生成が終わっていない
				if (res.HasFailed)
					return false;

				res.IsCreated = true;
				InstanceResourceState = ResourceState.Created;

				// 生成されたリソースを受け取る
				_rectVertex = res.RectVertex;
				_flippedRectVertex = res.FlippedRectVertex;
				_frameTexture = res.Texture;
				// From here the fields own the resources; with _Resource null, clearResourceCore
				// disposes them through the fields instead of canceling.
				_Resource = null;
			}

			return true;
		}
		#endregion

#region 描画前処理
		public sealed override void onPreDraw(DrawSchedule next_schedule)
		{
			// With a thread running, only the schedule is handed over, and a stored thread
			// exception is rethrown on every call until ThreadStop clears it. Without a thread,
			// strokes are read and rendered at full size on this thread.
			if (_StrokeRenderThread != null) {
				LockStart();
				try {
					System.Exception threadException = _threadException;
					if(threadException != null)
						throw threadException;
					_StrokeRenderSchedule = next_schedule;
				} finally {
					LockEnd();
				}
			} else if (_DrawStrokeData(next_schedule)) {
				_makeFrameBitmap(true);
				_renderingCompleted = true;
			}
		}
#endregion
		/////////////////////////////////////////////////////////////////////
		///ここから先のメソッドは必要になるまで実装しなくてもOK。

#region 描画可能かどうかのチェック
		public sealed override bool isReadyToDraw(DrawSchedule schd)
		{
			// Drawing waits until the first stroke bitmap exists; restrictRendering resets the
			// flag in _DrawStrokeData.
			Debug.Assert(InstanceResourceState == ResourceState.Created);
			return _renderingCompleted;
		}
#endregion

#region アイコン生成メソッド
		public sealed override System.Windows.UIElement CreateIcon()
		{
			System.Windows.Controls.Image icon;
			try
			{
				Assembly myAssembly = Assembly.GetExecutingAssembly();		// このアセンブリのAssemblyオブジェクト取得

				// リソースの取得
				FrameworkElement obj;
				// The reader only wraps the manifest stream: XamlReader reads BaseStream, and
				// disposing the reader closes that stream.
				using (var iconResource = new StreamReader(myAssembly.GetManifestResourceStream("DigitalInk.xaml"), System.Text.Encoding.UTF8))
					obj = (FrameworkElement)XamlReader.Load(iconResource.BaseStream);
				// アイコンのイメージをセットする
				icon = (System.Windows.Controls.Image)obj.FindName("image");
				// If the XAML has no element named image, the loaded element is returned without
				// an image source.
				if (icon != null)
				{
					var iconImage = System.Windows.Media.Imaging.BitmapFrame.Create(myAssembly.GetManifestResourceStream("deccopen.png"));
					icon.Source = iconImage;
				}
				return obj;
			}
			catch (System.Exception e)
			{
				Debug.Log("Error accessing resources!" + e.Message);
				Debug.DebugAssert(false);
				// The error is logged and then rethrown to the caller.
				throw;
			}
		}
#endregion

#region リソースコントロールメソッド
		public unsafe void clearResourceCore()
		{
			// In None state no thread was started; ThreadStop itself does nothing when there is no
			// thread.
			if (InstanceResourceState != ResourceState.None)
			{
				// スレッドが動いていたら終わらせる
				ThreadStop();
			}

			// 生成中のリソースは、生成スレッドが終わっていればここで、終わっていなければスレッドが解放する
			var pending = _Resource;
			// _Resource is non-null only while creation is still pending; marking it canceled
			// under the lock lets the pool thread dispose anything it finishes later.
			if (pending != null)
			{
				lock (pending)
				{
					pending.IsCanceled = true;
					releasePendingResources(pending);
				}
				_Resource = null;
			}

			// 初期化が終わった状態の時に解放
			if (InstanceResourceState == ResourceState.Created)
			{
				// Only in Created state do these fields own the vertices and texture handed over
				// by isResourceReady.
				var vertex = _rectVertex;
				if (vertex != null)
				{
					vertex.Dispose();
					_rectVertex = null;
				}
				var flippedVertex = _flippedRectVertex;
				if (flippedVertex != null)
				{
					flippedVertex.Dispose();
					_flippedRectVertex = null;
				}
				var texture = _frameTexture;
				if(texture != null)
				{
					texture.Dispose();
					_frameTexture = null;
				}
			}

			// The native buffer exists from OnCreateInstanceResource on, whether or not creation
			// finished, so it is released outside the state check.
			var buf = _frameTextureBuf;
			if(buf != null)
			{
				NativeMethods.Destroy(buf);
				NativeMethods.Delete(buf);
				_frameTextureBuf = null;
			}

			// RenderTargetBitmap使いまわし用の辞書の登録をクリア
			ClearRBDictionary();

			InstanceResourceState = ResourceState.None;
		}
#endregion

#region スレッドの終了
		// スレッドが起動中であるならば終了させる
		private void ThreadStop()
		{
			var thread = _StrokeRenderThread;
			if(thread != null)
			{
				// スレッド終了シーケンス
				_interruptThread = true;
				// The flag ends the loop at its next check, Interrupt wakes the thread out of
				// Sleep with ThreadInterruptedException, and Join waits for it to finish before
				// the fields are reset.
				thread.Interrupt();
				_StrokeRenderThread.Join();

				// 解放
				_StrokeRenderThread = null;
				_StrokeRenderSchedule = null;
				_threadException = null;
			}
		}
#endregion

#region ネイティブリソースの開放
		// リソースの開放を行う
		private void DisposeCore()
		{
			// リソースの開放メソッド
			clearResourceCore();
		}

		// ファイナライザから呼ばれた時もリソースを開放する
		private void DisposeCoreSafely()
		{
			DisposeCore();
		}
#endregion

		#region ストロークデータの読み込み
		// 描画スケジュールを受け取ってストロークのデータを読み込む
		// 描画し直す必要があれば true を返す
		private bool _DrawStrokeData(DrawSchedule schd)
		{
			Debug.Assert(InstanceResourceState == ResourceState.Created );
			// firstTime stays true until a stroke bitmap has been completed, and becomes true
			// again after restrictRendering resets the flag.
			bool firstTime = ( _renderingCompleted == false );

			// Evaluates the parameters at the frame's render time and keeps the result for OnDraw
			// and _makeFrameBitmap.
			var digitalInkProperty = (DigitalInkProperty)DigitalInkPropertySetting.getSetting( ParamList, SourceElement, schd.renderTime);
			_currentDigitalInkProperty = digitalInkProperty;
			if ( digitalInkProperty.restrictRendering ) {
				_renderingCompleted = false;
			}

			DigitalInkPropertySetting.readStrokeCollection( ParamList, digitalInkProperty, firstTime, schd.renderTime, SourceElement);

			// 前フレームとストロークが変わっていない時は描画しない
			return firstTime || digitalInkProperty.obtainedStrokeCollectionIsUpdated;
		}
#endregion

		///<summary> ストローク描画スレッドを開始する </summary> 
		private void _initializeThread()
		{
			// Only one thread per instance-resource lifetime; ThreadStop clears the field.
			Debug.Assert(_StrokeRenderThread == null);

			// スレッド処理初期化
			_interruptThread			= false;
			_threadException			= null;
			var thread = new Thread(RenderThreadFunc);
			_StrokeRenderThread = thread;
			// Being a background thread, it does not keep the process alive; BelowNormal priority
			// yields to the drawing threads.
			thread.IsBackground = true;
			_StrokeRenderThread.Priority = ThreadPriority.BelowNormal;
			_StrokeRenderThread.Start(this);
		}

		/// <summary>
		/// ストロークを描画する
		/// </summary>
		private unsafe void _makeFrameBitmap(bool firstTime)
		{
			double width = SourceElement.Width;
			double height = SourceElement.Height;

			double size = 1.0;
			if (firstTime) {
				size = 1.0;
			} else {
				// Inline calls (firstTime) render at full size, while the thread caps the longer
				// side at 1024. For 1920×1080 the ratio is min(0.533, 0.948) = 0.533, giving
				// 1024×576; for 800×600 both ratios exceed 1, so size stays 1.0.
				var resizeRatio = System.Math.Min(1024d / width, 1024d / height);
				if (resizeRatio <= 1.0)
					size = resizeRatio;
			}

			int w = (int)(size * width);
			int h = (int)(size * height);

			// Odd sizes are rounded up to even, so 1023 becomes 1024.
			if ( w % 2 == 1 ) {
				w = w + 1; }
			if ( h % 2 == 1 ) {
				h = h + 1; }

			// Both formats use 4 bytes per pixel, so 1024×576 gives a pitch of 4096 bytes and a
			// buffer of 2,359,296 bytes.
			int texPitch = w << 2;
			int bufSize = texPitch * h;

			// WPF draws in units of 1/96 inch, so a DPI of size×96 scales the strokes by size. At
			// 0.533, strokes drawn for the full frame fit the 1024-wide bitmap.
			double scale = size * 96d;

			// 大きさが変わった時だけテクスチャと頂点を作り直す
			LockStart();
			try {
				// Needs the texture and vertices from isResourceReady. They are replaced under the
				// lock because OnDraw reads them, and the vertices keep the frame's full size so a
				// smaller texture is stretched over the whole frame.
				if (_frameTexture.Width != w || _frameTexture.Height != h) {
					_frameTexture.Dispose();
					_frameTexture = new DynamicTexture(w, h, ColorFmt.A8R8G8B8);
					int vertexHeight = (int)height;
					int vertexWidth = (int)width;

					// 上から
					_rectVertex.Dispose();
					_rectVertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, vertexWidth, vertexHeight, false);
					// 下から
					_flippedRectVertex.Dispose();
					_flippedRectVertex = Drawing.CreateRectVertex(VertexTypes.XYZ | VertexTypes.Tex1, vertexWidth, vertexHeight, true);
				}
			} finally {
				LockEnd();
			}

			var image = new DrawingVisual();
			var dc = image.RenderOpen();
			// All strokes are drawn into one DrawingVisual, which is closed before it is rendered.
			using (var ItemGetter = _currentDigitalInkProperty.viewStrokeCollection.ConvertToStrokeCollection().GetEnumerator())
			{
				while (ItemGetter.MoveNext())
				{
					ItemGetter.Current.Draw(dc);
				}
			}
			dc.Close();

			// Each thread keeps its own bitmap, recreated only when the pixel size changes, and
			// cleared before rendering so erased strokes do not remain.
			var strokeTargetBitmap = _renderTargetBitmap;
			if ( strokeTargetBitmap == null ||
				strokeTargetBitmap.PixelWidth != w ||
				strokeTargetBitmap.PixelHeight != h ) {
				strokeTargetBitmap =
					new RenderTargetBitmap(w, h, scale, scale, PixelFormats.Pbgra32);
				_renderTargetBitmap = strokeTargetBitmap;
			}
			// 古い画像に重ねて表示するとなんか表現がみにくい
			strokeTargetBitmap.Clear();
			strokeTargetBitmap.Render( image );

			// ネイティブバッファを確保してピクセルをコピーする
			NativeMethods.Assign(_frameTextureBuf, (uint)bufSize, (sbyte)0);
			var zbuf = _frameTextureBuf;
			// バッファの先頭と末尾
			int first = zbuf->first;
			int last = zbuf->last;
			// An empty span between first and last throws before CopyPixels writes through the
			// pointer.
			if((uint)(last - first) == 0u)
				NativeMethods.ThrowOutOfRange();
			var bitmapBuf = new IntPtr(first);
			System.Windows.Int32Rect rect = System.Windows.Int32Rect.Empty;

			// Int32Rect.Empty copies the whole bitmap into the native buffer with row stride
			// texPitch.
			strokeTargetBitmap.CopyPixels(rect, bitmapBuf, bufSize, texPitch);

			LockStart();
			try {
				// The upload uses the same pitch and row count as the copy into the native buffer.
				if(_frameTexture != null)
					((DynamicTexture)_frameTexture).Transfer(NativeMethods.ElementAt(_frameTextureBuf, 0u), texPitch, h);
			} finally {
				LockEnd();
			}
		}

		#region 描画用のインスタンス
		// ストローク描画用の頂点とテクスチャ
		private Vertex _rectVertex;

		private Vertex _flippedRectVertex;

		private Texture _frameTexture;

		// ストロークのビットマップを受け取るネイティブバッファ
		private unsafe NativeBuffer* _frameTextureBuf;

		// 生成中のリソース
		private PendingResources _Resource;

		// 現在のタブレットの描画情報
		private DigitalInkProperty _currentDigitalInkProperty;
		#endregion

		#region スレッド用のインスタンス
		// スレッドで描画するスケジュール
		private DrawSchedule _StrokeRenderSchedule;

		/// <summary>
		/// Set by ThreadStop and read by the render loop without taking a lock.
		/// </summary>
		private bool _interruptThread;

		/// <summary>
		/// Written by the render thread under _lockObject, and cleared only by ThreadStop or
		/// _initializeThread.
		/// </summary>
		private Exception _threadException;

		private Thread _StrokeRenderThread;

		/// <summary>
		/// True once a stroke bitmap exists; it gates isReadyToDraw and decides firstTime in
		/// _DrawStrokeData.
		/// </summary>
		private bool _renderingCompleted;
		#endregion
	}
}
