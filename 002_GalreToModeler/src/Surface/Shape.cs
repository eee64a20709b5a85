/*
 * Base element for shapes drawn on a ModelerSurface. It holds position, z-order, links, per-shape
 * custom properties and move animation, and it writes these to XML attributes and reads them back.
 * Position and z-index changes go through SetPosition and SetZIndex, which skip unchanged values
 * and then report a layout change to the surface. Subclasses override virtuals such as Key,
 * ModelNode, CanDrag and IsLinksObstacle to opt in to behaviour. Absolute coordinates are the
 * shape's left-top plus its ParentShape's left-top. Custom properties live in a PropertyDictionary
 * that calls ShapesChanged when a stored value really changes, except while Read turns that off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;
using System.Collections;

using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using System.Xml;
using GalreTo.Modeler.Utilities;
using GalreTo.Modeler.Automation;
using GalreTo.Modeler.Controls;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows.Shapes;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// Abstract shape visual, used by solar and tree canvases to position shape child elements based on certain algorhythm.
    /// </summary>
    public abstract class Shape : FrameworkElement, IDesignShape, IBoundNode
    {
        /// <summary>
        /// Shared dashed-rectangle focus style, which FlowerShape and TreeShape also assign to
        /// their child shapes.
        /// </summary>
        public static Style DefaultFocusVisualStyle = GetFocusVisualStyle();
        public static Typeface DefaultBaseTypeFace = new Typeface(new FontFamily("MS Reference Sans Serif"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        public static double DefaultBaseFontSize = 12;

        /// <summary>
        /// String-keyed store for custom attributes. A change notifies the surface through
        /// ShapesChanged only when SetDirty is true and the stored content actually changes.
        /// </summary>
        internal class PropertyDictionary : IEnumerable<KeyValuePair<string, object>>
        {
            private ModelerSurface _surface;

            public PropertyDictionary(ModelerSurface surface)
            {
                _surface = surface;
                Base = new Dictionary<string, object>();
                // Notifications are on by default; Read switches them off for the time it loads
                // values.
                SetDirty = true;
            }

            public void RaiseDirty()
            {
                _surface.Surface.ShapesChanged();
            }

            public bool SetDirty
            {
                get;
                set;
            }

            public Dictionary<string, object> Base
            {
                get;
                private set;
            }

            public void Clear()
            {
                // An empty dictionary returns early, so clearing it twice raises only one change
                // notification.
                if (Base.Count == 0)
                {
                    return;
                }

                Base.Clear();

                if (SetDirty)
                {
                    _surface.Surface.ShapesChanged();
                }
            }

            public int Count
            {
                get
                {
                    return Base.Count;
                }
            }

            public bool TryGetValue(string name, out object value)
            {
                return Base.TryGetValue(name, out value);
            }

            public void Add(string name, object value)
            {
                object current;
                // An existing key holding an equal value (both null, or Equals returning true) is
                // left alone and does not notify. For example, Add("Color", "Red") called twice
                // notifies only once.
                if (Base.TryGetValue(name, out current))
                {
                    if (current == null)
                    {
                        if (value == null)
                        {
                            return;
                        }
                    }
                    else if (current.Equals(value)) // value == current
                    {
                        return;
                    }
                }

                // A new key or a changed value, including null replacing a non-null value,
                // overwrites the entry and notifies when SetDirty allows.
                Base[name] = value;
                if (SetDirty)
                {
                    _surface.Surface.ShapesChanged();
                }
            }

            #region IEnumerable<KeyValuePair<string,object>> Members

            public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
            {
                return Base.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        internal readonly PropertyDictionary _customNodeProperties;

        public Shape(ModelerSurface surface)
        {
            if (surface == null)
            {
                throw new ArgumentNullException("surface");
            }

            Surface = surface;
            this.Focusable = false;
            // Each shape owns its own custom property store, bound to the surface passed in.
            _customNodeProperties = new PropertyDictionary(surface);
        }

        public virtual string Key
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// By default this predicts nothing and returns false with a null element; subclasses
        /// override it to choose the element that should take focus for a key.
        /// </summary>
        internal virtual bool TryPredictFocus(Key key, out UIElement newFocus)
        {
            newFocus = null;
            return false;
        }

        protected internal virtual void OnLayoutChanged()
        {
            // Reports this shape as the source of the change; z-index and position changes both
            // end up here by default.
            Surface.OnLayoutChanged(Surface, new LayoutChangedEventArgs(this, true));
        }

        protected virtual void OnZIndexChanged()
        {
            OnLayoutChanged();
        }

        protected virtual void OnPositionChanged()
        {
            OnLayoutChanged();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ShapeAutomationPeer(this);
        }

        private double _lineHeight = -1;
        internal double LineHeight
        {
            get
            {
                if (_lineHeight < 0)
                {
                    _lineHeight = GetText("I").Height;
                }

                return _lineHeight;
            }
        }

        public virtual object ModelNode
        {
            get
            {
                return null;
            }
        }

        public Shape ParentShape
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a control style whose template is a black, 1-unit, 2-on-2-off dashed rectangle
        /// with corners of radius 2, pushed 2 units outside the element on every side by the
        /// negative margin.
        /// </summary>
        private static Style GetFocusVisualStyle()
        {
            ControlTemplate template = new ControlTemplate();
            FrameworkElementFactory f = new FrameworkElementFactory(typeof(Rectangle));
            f.SetValue(Rectangle.MarginProperty, new Thickness(-2.0));
            f.SetValue(Rectangle.RadiusXProperty, 2.0);
            f.SetValue(Rectangle.RadiusYProperty, 2.0);
            f.SetValue(Rectangle.StrokeThicknessProperty, 1.0);
            f.SetValue(Rectangle.StrokeProperty, Brushes.Black);
            f.SetValue(Rectangle.StrokeDashArrayProperty, new DoubleCollection(new double[] { 2, 2 }));
            template.VisualTree = f;

            return new Style(typeof(Control))
            {
                Setters =
                {
                    new Setter(Control.TemplateProperty, template)
                }
            };
        }

        /// <summary>
        /// Same dashed rectangle, but inset 2 units at the top-left and stretched past the right
        /// and bottom edges by the tile size. For example, with 16x16 tiles the rectangle starts at
        /// (2,2) and ends 16 units beyond the element's right and bottom edges.
        /// </summary>
        internal static Style GetCanvasFocusVisualStyle(double tileWidth, double tileHeight)
        {
            ControlTemplate template = new ControlTemplate();
            FrameworkElementFactory f = new FrameworkElementFactory(typeof(Rectangle));
            f.SetValue(Rectangle.MarginProperty, new Thickness(2.0, 2.0, -tileWidth, -tileHeight));
            f.SetValue(Rectangle.RadiusXProperty, 2.0);
            f.SetValue(Rectangle.RadiusYProperty, 2.0);
            f.SetValue(Rectangle.StrokeThicknessProperty, 1.0);
            f.SetValue(Rectangle.StrokeProperty, Brushes.Black);
            f.SetValue(Rectangle.StrokeDashArrayProperty, new DoubleCollection(new double[] { 2, 2 }));
            template.VisualTree = f;

            return new Style(typeof(Control))
            {
                Setters =
                {
                    new Setter(Control.TemplateProperty, template)
                }
            };
        }

        public virtual bool IsHightlighted
        {
            get;
            set;
        }

        public virtual bool CanDrag
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanLink
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsLinksObstacle
        {
            get
            {
                return false;
            }
        }

        public virtual ModelerSurface Surface
        {
            get;
            set;
        }

        public virtual Typeface BaseTypeFace
        {
            get
            {
                return DefaultBaseTypeFace;
            }
        }

        /// <summary>
        /// Uses a default padding of 20 units around the shape.
        /// </summary>
        public void ZoomTo()
        {
            ZoomTo(20.0);
        }

        /// <summary>
        /// Acts only when the first visual child is a FrameworkElement. The zoom target is the
        /// absolute bounds grown by offset on each side, so a 100x50 shape at (10,10) with offset
        /// 20 zooms to a rectangle at (-10,-10) of size 140x90.
        /// </summary>
        public void ZoomTo(double offset)
        {
            if (VisualChildrenCount > 0)
            {
                FrameworkElement element = GetVisualChild(0) as FrameworkElement;
                if (element != null)
                {
                    Rect rect = AbsoluteBounds;
                    rect.Inflate(offset, offset);
                    Surface.ZoomToRect(rect);
                }
            }
        }

        /// <summary>
        /// Does nothing for shapes that are not link obstacles. The graph and links are refreshed
        /// only when the absolute bounds differ from the last recorded ones, which start out as
        /// Rect.Empty.
        /// </summary>
        protected virtual void UpdateGraph()
        {
            if (!IsLinksObstacle)
            {
                return;
            }

            // optimisation: update graph only if bound has changed
            Rect lastBounds = ((IBoundNode)this).Bounds;
            if (lastBounds == _lastBounds)
            {
                return;
            }

            Surface.Graph.Update(this);
            InvalidateLinks();
            // The bounds are recorded only after the graph update and link invalidation have run.
            _lastBounds = lastBounds;
        }

        public virtual double FontSize
        {
            get
            {
                return DefaultBaseFontSize;
            }
        }

        protected internal FormattedText GetText(string text)
        {
            return GetText(text, FontSize);
        }

        /// <summary>
        /// Uses the surface's font family, style, weight, stretch and foreground, with only the
        /// size coming from the caller, so BaseTypeFace plays no part here.
        /// </summary>
        protected internal FormattedText GetText(string text, double emSize)
        {
            return new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(Surface.FontFamily, Surface.FontStyle, Surface.FontWeight, Surface.FontStretch),
                emSize,
                Surface.Foreground);
        }

        /// <summary>
        /// Forces a measure with unbounded space only when nothing has been measured yet, meaning
        /// both desired dimensions are zero.
        /// </summary>
        private void EnsureMeasure()
        {
            Size size = this.DesiredSize;
            if (size.Width == 0 && size.Height == 0)
            {
                Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
        }

        /// <summary>
        /// Returns the offset that centres this shape within element, which is half the difference
        /// of their sizes. For example, a 40x20 shape inside a 100x60 element gives (30,20); the
        /// values are negative when this shape is the larger one.
        /// </summary>
        public Point GetCenterFrom(UIElement element)
        {
            if (element == null)
            {
                throw new ArgumentException("element");
            }

            Size thisSize = this.GetSize();
            Size thatSize = element.GetSize();

            double x = ((thatSize.Width - thisSize.Width) / 2);
            double y = ((thatSize.Height - thisSize.Height) / 2);

            return new Point(x, y);
        }

        public virtual Point GetPosition()
        {
            return this.GetLeftTop();
        }

        /// <summary>
        /// Converts the left-top to surface coordinates by adding the parent's left-top; with no
        /// parent it equals GetPosition.
        /// </summary>
        public virtual Point GetAbsolutePosition()
        {
            return this.GetLeftTop() + ParentPosition;
        }

        /// <summary>
        /// Inverse of GetAbsolutePosition: removes the parent offset before storing the local
        /// position.
        /// </summary>
        public virtual void SetAbsolutePosition(Point point)
        {
            SetPosition(point - ParentPosition);
        }

        /// <summary>
        /// An unchanged point returns early, so no layout notification fires.
        /// </summary>
        public virtual void SetPosition(Point point)
        {
            if (point == GetPosition())
            {
                return;
            }

            this.SetLeftTop(point);
            OnPositionChanged();
        }


        public virtual void SetPosition(double x, double y)
        {
            SetPosition(new Point(x, y));
        }

        /// <summary>
        /// Moves the shape relative to its current left-top.
        /// </summary>
        public virtual void SetPosition(Vector v)
        {
            SetPosition(this.GetLeftTop() + v);
        }

        /// <summary>
        /// Follows the same skip-if-equal rule as SetPosition before notifying layout.
        /// </summary>
        public virtual void SetZIndex(int value)
        {
            if (Panel.GetZIndex(this) == value)
            {
                return;
            }
            
            Panel.SetZIndex(this, value);
            OnZIndexChanged();
        }

        public Rect AbsoluteBounds
        {
            get
            {
                return new Rect(this.GetPosition() + ParentPosition, this.GetSize());
            }
        }

        /// <summary>
        /// Uses only the direct parent's left-top, not the whole chain of ancestors; with no parent
        /// the offset is a zero vector.
        /// </summary>
        public Vector ParentPosition
        {
            get
            {
                if (ParentShape != null)
                {
                    return ParentShape.GetLeftTopVector();
                }

                return default(Vector);
            }
        }

        public virtual ProjectPart Part
        {
            get
            {
                return null;
            }
        }

        virtual public Object  PropertyGridObject 
        {
            get { return ModelNode; }
        }
        /// <summary>
        /// Returns the class name with a trailing "Shape" removed, so FlowerShape gives "Flower";
        /// other names pass through unchanged.
        /// </summary>
        string IDesignShape.Type
        {
            get
            {
                string name = this.GetType().Name;
                if (name.EndsWith("Shape"))
                {
                    return name.Substring(0, name.Length - "Shape".Length);
                }
                return name;
            }
        }

        /// <summary>
        /// The explicit interface entry checks its arguments before handing off to the overridable
        /// Write.
        /// </summary>
        void IDesignShape.Write(Model.Design.Surface surface, XmlWriter writer, ProjectSaveOptions options)
        {
            if (surface == null)
            {
                throw new ArgumentNullException("surface");
            }

            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.Write(surface, writer, options);
        }

        protected virtual void Write(Model.Design.Surface surface, XmlWriter writer, ProjectSaveOptions options)
        {
            // Position and z-index are read only on the element's own dispatcher thread; from any
            // other thread only the custom properties are written.
            if (this.Dispatcher.CheckAccess())
            {
                // position
                Point p = this.GetPosition();
                // A NaN coordinate means no position, so nothing is written. The point is
                // formatted with the invariant culture, which Read also uses to parse it back.
                if (!Double.IsNaN(p.X) && !Double.IsNaN(p.Y))
                {
                    writer.WriteAttributeString("Position", p.ToString(CultureInfo.InvariantCulture));
                }

                // Z index
                int z = Panel.GetZIndex(this);
                // Zero is the default z-index and is not written.
                if (z != 0)
                {
                    writer.WriteAttributeString("ZIndex", z.ToString());
                }
            }

            if (_customNodeProperties != null && _customNodeProperties.Count > 0)
            {
                foreach (KeyValuePair<string, object> pair in _customNodeProperties)
                {
                    // Each custom value is written in its string form, and a null value becomes an
                    // empty string.
                    string value = string.Format("{0}", pair.Value);
                    writer.WriteAttributeString(pair.Key, value);
                }
            }
        }

        protected virtual bool ReadAttribute(Model.Design.Surface surface, XmlAttribute attribute)
        {
            return false;
        }

        protected virtual void Read(Model.Design.Surface surface, XmlElement element)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                // Attributes whose name starts with an underscore, or that carry a namespace, are
                // skipped and never become custom properties.
                if (attribute.Name.StartsWith("_") || !string.IsNullOrEmpty(attribute.NamespaceURI))
                {
                    continue;
                }

                // position
                if (attribute.Name == "Position")
                {
                    // The default is a NaN point; the position is applied only when both
                    // coordinates are real numbers and the call is on the UI thread.
                    Point p = ConvertUtilities.ChangeType(attribute.Value, new Point(double.NaN, double.NaN), CultureInfo.InvariantCulture);
                    if (!Double.IsNaN(p.X) && !Double.IsNaN(p.Y))
                    {
                        if (this.Dispatcher.CheckAccess())
                        {
                            SetPosition(p);
                        }
                    }

                    continue;
                }

                // z
                if (attribute.Name == "ZIndex")
                {
                    // Zero is both the default and the value Write leaves out, so it is not
                    // applied.
                    int z = ConvertUtilities.ChangeType(attribute.Value, 0);
                    if (z != 0)
                    {
                        if (this.Dispatcher.CheckAccess())
                        {
                            SetZIndex(z);
                        }
                    }

                    continue;
                }

                // Subclasses claim their own attributes here; whatever they reject falls through
                // to the custom properties.
                if (ReadAttribute(surface, attribute))
                {
                    continue;
                }
                
                string name = ConvertUtilities.Nullify(attribute.Name, true);
                if (name != null)
                {
                    // Loaded values should not mark the surface as changed, so notifications are
                    // suppressed while setting, and the previous flag is restored even if the set
                    // throws.
                    bool setDirty = _customNodeProperties.SetDirty;
                    _customNodeProperties.SetDirty = false;
                    try
                    {
                        SetCustomPropertyValue(name, attribute.Value);
                    }
                    finally
                    {
                        _customNodeProperties.SetDirty = setDirty;
                    }
                }
            }
        }

        void IDesignShape.Read(Model.Design.Surface surface, XmlElement element)
        {
            if (surface == null)
            {
                throw new ArgumentNullException("surface");
            }

            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            this.Read(surface, element);
        }

       Rect IBoundNode.Bounds
       {
         get { return this.AbsoluteBounds ; }
       }

       public T GetCustomPropertyValue<T>(string name)
       {
          return GetCustomPropertyValue(name, default(T));
       }

       /// <summary>
       /// A missing name returns defaultValue. A stored value, which after Read is the attribute
       /// string, goes through ConvertUtilities.ChangeType together with defaultValue.
       /// </summary>
       public virtual  T    GetCustomPropertyValue<T>(string name, T defaultValue)    
       {
          if (name == null)
          {
              throw new ArgumentNullException("name");
          }

          object value;
          if (!_customNodeProperties.TryGetValue(name, out value))
          {
              return defaultValue;
          }

          return ConvertUtilities.ChangeType(value, defaultValue);    	
      }

      /// <summary>
      /// Because this is virtual, an override also intercepts the values loaded by Read.
      /// </summary>
      public virtual void  SetCustomPropertyValue(string name, object value)    
       {
          if (name == null)
          {
              throw new ArgumentNullException("name");
          }

            _customNodeProperties.Add(name, value);

      }    

      // Links management 

      private readonly  List<ILink>  _links = new List<ILink>(); // cannot use an HashList here, loose link order. Those are needed to be sorted bythe link engine
       
      public IEnumerable<ILink> Links
      {
        get { return _links; }
      }

      /// <summary>
      /// Starts as Rect.Empty so the first UpdateGraph compares against no previously recorded
      /// bounds.
      /// </summary>
      private Rect    _lastBounds = Rect.Empty;

      public void BringLinksToFront()
      {
        foreach ( var ilink in _links )
          ilink.BringToFront();
      }

      internal void InvalidateLinks()
      {
          foreach (ILink link in _links)
          {
            link.Invalidate();
          }
      }
      /// <summary>
      /// Collapses every attached link; ShowLinks undoes this.
      /// </summary>
      public  virtual void  HideLinks()    
       {
           foreach (var ilink in _links)
               ilink.Visibility = Visibility.Collapsed ;
       }

       public virtual void  ShowLinks()    
       {
           foreach (var ilink in _links)
               ilink.Visibility = Visibility.Visible;
       }

       public void RemoveLink(ILink link)
       {
         _links.Remove(link);
       }
       public void AddLink(ILink link)
       {
         _links.Add(link);
       }

      // Animations management 

      private Point?  _animateMovePoint;

      /// <summary>
      /// Animates Canvas.Left and Canvas.Top separately, from the current absolute left-top to
      /// point, with exponential ease-out and a duration argument of 1000. The target is stored
      /// first, so when an animation completes StopAnimateMove can pin the shape there through
      /// SetPosition.
      /// </summary>
      public void AnimateMove(Point point, EventHandler<ShapeEventArgs> tickHandler)
      {
            Rect rect = this.AbsoluteBounds;

            this._animateMovePoint = point;
            ExponentialDoubleAnimation animation1 = new ExponentialDoubleAnimation(rect.Left, point.X, 2, EdgeBehavior.EaseOut, 1000);
            if (tickHandler != null)
            {
                // Each animation gets its own handler, so a cancel removes only the clock that
                // raised it.
                AnimationTickHandler handler = new AnimationTickHandler(tickHandler, this);
                animation1.CurrentTimeInvalidated += new EventHandler(handler.AnimationTick);
            }
            animation1.Completed += new EventHandler(AnimationCompleted);

            this.BeginAnimation(Canvas.LeftProperty, animation1);

            ExponentialDoubleAnimation animation2 = new ExponentialDoubleAnimation(rect.Top, point.Y, 2, EdgeBehavior.EaseOut, 1000);
            if (tickHandler != null)
            {
                AnimationTickHandler handler = new AnimationTickHandler(tickHandler, this);
                animation2.CurrentTimeInvalidated += new EventHandler(handler.AnimationTick);
            }
            animation2.Completed += new EventHandler(AnimationCompleted);

            this.BeginAnimation(Canvas.TopProperty, animation2);
      }

      /// <summary>
      /// Forwards animation ticks to a ShapeEventArgs handler. When the handler sets Cancel, the
      /// clock is removed, later ticks are ignored, and the shape's current left-top, if it is not
      /// NaN, becomes the point that StopAnimateMove settles on.
      /// </summary>
      internal class AnimationTickHandler
      {
        private EventHandler<ShapeEventArgs> _handler;
        private Shape _shape;
        private bool _canceled;

        public AnimationTickHandler(EventHandler<ShapeEventArgs> handler, Shape shape)
        {
          _shape = shape;
          _handler = handler;
        }

        public void AnimationTick(object sender, EventArgs e)
        {
          if (_canceled)
          {
            return;
          }
          ShapeEventArgs ee = new ShapeEventArgs(_shape);
          _handler(sender, ee);
          if (ee.Cancel)
          {
            Point p = _shape.GetLeftTop();
            AnimationClock clock = (AnimationClock)sender;
            clock.Controller.Remove();
            _canceled = true;
            if (!double.IsNaN(p.X) && !double.IsNaN(p.Y))
            {
              _shape._animateMovePoint = p;
            }
          }
        }
      }

      /// <summary>
      /// Clearing both animations lets Canvas.Left and Canvas.Top drop back to their base values.
      /// The stored target, or the cancel point, is then applied through SetPosition so a layout
      /// notification fires. The field is cleared so a second call restores nothing more.
      /// </summary>
      public void StopAnimateMove()
      {
        this.BeginAnimation(Canvas.LeftProperty,null);
        this.BeginAnimation(Canvas.TopProperty,null);
        
        if (_animateMovePoint != null)
        {
          this.SetPosition(_animateMovePoint.Value);
          _animateMovePoint = null;
        }
      }
      /// <summary>
      /// Runs once for each of the two animations; the first completion stops both, and the second
      /// finds no stored point.
      /// </summary>
      void AnimationCompleted(object sender, EventArgs e)
      {
        this.StopAnimateMove();
      }


      // Callbacks

      public virtual void OpenEditor(Point mousePoint) { }
      public virtual void EditorClosed(bool commit, string text, object editingObject) { }
    }
}
