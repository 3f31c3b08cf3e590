using System.Windows;
using System.Windows.Media;

namespace BraveVel
{
    // see https://msdn.microsoft.com/en-us/library/ms742636.aspx#_Toc203883265
    public class VisualTargetPresentationSource : PresentationSource
    {
        #region private fields

        private VisualTarget _visualTarget;
        private bool _isDisposed;

        #endregion

        /// <summary>
        /// Registers as an active source at once; Dispose must be called to remove it.
        /// </summary>
        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            _visualTarget = new VisualTarget(hostVisual);
            AddSource();
        }

        /// <summary>
        /// The size of the root visual
        /// </summary>
        public Size DesiredSize { get; private set; } = new Size();

        #region PresentationSource members

        public override Visual RootVisual
        {
            // Any exception while reading the root is swallowed and reported as no root.
            get
            {
                try
                {
                    return _visualTarget.RootVisual;
                }
                catch
                {
                    return null;
                }
            }

            set
            {
                Visual oldRoot = _visualTarget.RootVisual;

                // Set the root visual of the VisualTarget.  This visual will
                // now be used to visually compose the scene.
                _visualTarget.RootVisual = value;

                // Tell the PresentationSource that the root visual has
                // changed.  This kicks off a bunch of stuff like the
                // Loaded event.
                RootChanged(oldRoot, value);

                // Kickoff layout...
                UIElement rootElement = value as UIElement;

                if (rootElement != null)
                {
                    // Measures with unlimited space so the element reports its natural size, then
                    // arranges at that size; DesiredSize records it for the host.
                    rootElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                    DesiredSize = rootElement.DesiredSize;
                }
                else
                {
                    // A non-UIElement root, or null, has no layout, so the size is reported as
                    // zero.
                    DesiredSize = new Size(0, 0);
                }
            }
        }

        #endregion

        #region implementation of abstract PresentationSource members

        protected override CompositionTarget GetCompositionTargetCore()
        {
            return _visualTarget;
        }

        public override bool IsDisposed => _isDisposed;

        /// <summary>
        /// Removes the source before marking it disposed; calling it twice calls RemoveSource
        /// again.
        /// </summary>
        internal void Dispose()
        {
            RemoveSource();
            _isDisposed = true;
        }

        #endregion
    }
}
