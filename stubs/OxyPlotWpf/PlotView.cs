// Stands for the PlotView control of OxyPlot.Wpf, which no registry serves: it shows a PlotModel
// (drawn by OxyPlot.SkiaSharp into a bitmap) and hands the mouse on to the model. Written from
// the SmartControl views that show the view models' PlotModels.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OxyPlot.SkiaSharp;
using SkiaSharp;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Shows <see cref="Model"/>. The model redraws it through <see cref="InvalidatePlot"/>, from
    /// any thread.
    /// </summary>
    public class PlotView : FrameworkElement, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null, (d, _) => ((PlotView)d).AttachModel()));

        private PlotModel _actualModel;
        private WriteableBitmap _bitmap;
        private bool _isRedrawQueued;

        public PlotView()
        {
            // A PlotModel serves one view at a time, so an unloaded view lets go of it.
            Loaded += (_, __) => AttachModel();
            Unloaded += (_, __) => DetachModel();
        }

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public PlotModel ActualModel => _actualModel;

        Model IView.ActualModel => _actualModel;

        /// <summary>
        /// ActualController is null in this stub, whereas the OxyPlot.Wpf PlotView returns its
        /// Controller or a default PlotController and sends mouse input through it. Here the mouse
        /// handlers call the model directly.
        /// </summary>
        public IController ActualController => null;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// updateData is ignored in this stub, and every redraw updates the model's data.
        /// OxyPlot.Wpf updates the data only when updateData is true.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (_isRedrawQueued)
            {
                return;
            }

            _isRedrawQueued = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _isRedrawQueued = false;
                InvalidateVisual();
            }));
        }

        /// <summary>
        /// The tracker, cursor and zoom-rectangle methods do nothing in this stub. The OxyPlot.Wpf
        /// view shows the tracker and the zoom rectangle and sets the mouse cursor.
        /// </summary>
        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var model = _actualModel;
            var width = (int)ActualWidth;
            var height = (int)ActualHeight;
            if (model == null || width <= 0 || height <= 0)
            {
                return;
            }

            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
            {
                _bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
            }

            _bitmap.Lock();
            using (var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul), _bitmap.BackBuffer, _bitmap.BackBufferStride))
            using (var renderContext = new SkiaRenderContext { SkCanvas = surface.Canvas, RenderTarget = RenderTarget.Screen })
            {
                surface.Canvas.Clear(SKColors.Transparent);
                lock (model.SyncRoot)
                {
                    ((IPlotModel)model).Update(true);
                    ((IPlotModel)model).Render(renderContext, new OxyRect(0, 0, width, height));
                }
            }

            _bitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            _bitmap.Unlock();
            drawingContext.DrawImage(_bitmap, new Rect(0, 0, width, height));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Captured, so a drag that leaves the plot still ends with a MouseUp on the model.
            CaptureMouse();
            _actualModel?.HandleMouseDown(this, new OxyMouseDownEventArgs
            {
                Position = GetPosition(e),
                ChangedButton = (OxyMouseButton)((int)e.ChangedButton + 1),
                ClickCount = e.ClickCount
            });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            _actualModel?.HandleMouseMove(this, new OxyMouseEventArgs { Position = GetPosition(e) });
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ReleaseMouseCapture();
            _actualModel?.HandleMouseUp(this, new OxyMouseEventArgs { Position = GetPosition(e) });
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            _actualModel?.HandleMouseEnter(this, new OxyMouseEventArgs { Position = GetPosition(e) });
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            _actualModel?.HandleMouseLeave(this, new OxyMouseEventArgs { Position = GetPosition(e) });
        }

        private ScreenPoint GetPosition(MouseEventArgs e)
        {
            var position = e.GetPosition(this);
            return new ScreenPoint(position.X, position.Y);
        }

        private void AttachModel()
        {
            DetachModel();
            _actualModel = Model;
            if (_actualModel != null)
            {
                // A view whose Unloaded has not come yet gives the model up to this one.
                ((IPlotModel)_actualModel).AttachPlotView(null);
                ((IPlotModel)_actualModel).AttachPlotView(this);
            }

            InvalidatePlot();
        }

        private void DetachModel()
        {
            if (_actualModel != null && ReferenceEquals(_actualModel.PlotView, this))
            {
                ((IPlotModel)_actualModel).AttachPlotView(null);
            }

            _actualModel = null;
        }
    }
}
