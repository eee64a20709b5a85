namespace GalreTo.Modeler.Package.Resources
{
  using System.Reflection;

  /// <summary>
  ///   Represents the SR.
  /// </summary>
  internal sealed class SR
  {
    private static SR loader = null;
    private System.Resources.ResourceManager resources;

    /// <devdoc>
    ///   Initializes a new instance of the <see cref="SR"/> class.
    /// </devdoc>
    private SR()
    {
      this.resources = new System.Resources.ResourceManager(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", this.GetType().Module.Assembly);
    }

    /// <devdoc>
    ///   Returns the cached SR instance used by this class.
    /// </devdoc>
    private static SR GetLoader()
    {
      if (loader == null)
      {
        lock (typeof(SR))
        {
          if (loader == null)
            loader = new SR();
        }
      }

      return loader;
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(string name, params object[] args)
    {
      return GetString(null, name, args);
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(string name, object arg0)
    {
      return GetString(null, name, new object[] { arg0 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(string name, object arg0, object arg1)
    {
      return GetString(null, name, new object[] { arg0, arg1 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(string name, object arg0, object arg1, object arg2)
    {
      return GetString(null, name, new object[] { arg0, arg1, arg2 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(string name, object arg0, object arg1, object arg2, object arg3)
    {
      return GetString(null, name, new object[] { arg0, arg1, arg2, arg3 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key, culture and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0)
    {
      return GetString(culture, name, new object[] { arg0 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key, culture and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1)
    {
      return GetString(culture, name, new object[] { arg0, arg1 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key, culture and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2)
    {
      return GetString(culture, name, new object[] { arg0, arg1, arg2 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key, culture and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(System.Globalization.CultureInfo culture, string name, object arg0, object arg1, object arg2, object arg3)
    {
      return GetString(culture, name, new object[] { arg0, arg1, arg2, arg3 });
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key, culture and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(System.Globalization.CultureInfo culture, string name, params object[] args)
    {
      SR sys = GetLoader();
      if (sys == null)
        return null;

      string format = sys.resources.GetString(name, culture);

      if (format == null || format.Length == 0)
        return name;

      if (args != null && args.Length > 0)
        return string.Format(culture, format, args);

      return format;
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the resource value -corresponding to specified key, 
    /// take string as parameter and return string.
    ///    </para>
    /// </devdoc>
    public static string GetString(string name)
    {
      return GetString(null, name);
    }

    /// <devdoc>
    ///    <para>
    ///       Returns the formatted resource string
    ///       corresponding to specified key, culture and parameters.
    ///    </para>
    /// </devdoc>
    public static string GetString(System.Globalization.CultureInfo culture, string name)
    {
      SR sys = GetLoader();
      if (sys == null)
        return null;

      string format = sys.resources.GetString(name, culture);

      if (format == null || format.Length == 0)
        return name;

      return format;
    }

    private static System.Drawing.Bitmap GetGrayscaleImage(System.Drawing.Image image)
    {
      System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image.Width, image.Height);
      System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
      //create the grayscale ColorMatrix
      System.Drawing.Imaging.ColorMatrix matrix = new System.Drawing.Imaging.ColorMatrix(
          new float[][]
             {
              new float[] {.6f, .6f, .6f, 0, 0},
              new float[] {.9f, .9f, .9f, 0, 0},
              new float[] {.3f, .3f, .3f, 0, 0},
              new float[] {0, 0, 0, 1, 0},
              new float[] {0, 0, 0, 0, 1}
             });

      attributes.SetColorMatrix(matrix);

      using(System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
      {
        g.DrawImage(image, new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
            0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, attributes);
        return bitmap;
      }
    }
    private static System.Drawing.Icon _icon = null;
    /// <summary>
    ///   Gets the icon.
    /// </summary>
    /// <returns>
    ///   An <see cref="System.Drawing.Icon" />.
    /// </returns>
    public static System.Drawing.Icon GalreToIcon
    {
      get
      {
        if (_icon == null)
        {
          _icon = new System.Drawing.Icon(typeof(SR).Assembly.GetManifestResourceStream("GalreTo.Modeler.Package.Resources.Package.ico"));
        }
        return _icon;
      }
    }

    private static string _eula = null;
    /// <summary>
    ///   Gets the EULA.
    /// </summary>
    /// <returns>
    ///   The license text.
    /// </returns>
    public static string Eula
    {
      get
      {
        if (_eula == null)
        {
          using (System.IO.Stream stream = typeof(SR).Assembly.GetManifestResourceStream("GalreTo.Modeler.Package.Resources.EULA.rtf"))
          {
            System.IO.StreamReader reader = new System.IO.StreamReader(stream);
            _eula = reader.ReadToEnd();
          }
        }
        return _eula;
      }
    }

    private static System.Drawing.Image _about = null;
    /// <summary>
    ///   Gets the about image.
    /// </summary>
    /// <returns>
    ///   An <see cref="System.Drawing.Image" />.
    /// </returns>
    public static System.Drawing.Image About
    {
      get
      {
        if (_about == null)
          _about = System.Drawing.Image.FromStream(typeof(SR).Assembly.GetManifestResourceStream("GalreTo.Modeler.Package.Resources.About3.png"));
        return _about;
      }
    }

    private static System.Windows.Forms.ImageList _images32 = null;
    /// <summary>
    ///   Gets image list for Wizard.
    /// </summary>
    /// <returns>
    ///   An <see cref="System.Windows.Forms.ImageList" />.
    /// </returns>
    public static System.Windows.Forms.ImageList StarterWizardImages
    {
      get
      {
        if (_images32 == null)
          _images32 = GetImageList32(typeof(SR).Assembly.GetManifestResourceStream("GalreTo.Modeler.Package.Resources.StarterWizardImages.png"));
        return _images32;
      }
    }

    private static System.Windows.Forms.ImageList _gsimages32 = null;
    /// <summary>
    /// Gets image list with grayscale image.
    /// </summary>
    /// <value>The starter wizard grayscale images.</value>
    public static System.Windows.Forms.ImageList StarterWizardGrayscaleImages
    {
      get
      {
        if (_gsimages32 == null)
        {
          _gsimages32 = new System.Windows.Forms.ImageList();
          _gsimages32.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
          _gsimages32.ImageSize = new System.Drawing.Size(32, 32);
          foreach (System.Drawing.Image image in StarterWizardImages.Images)
            _gsimages32.Images.Add(GetGrayscaleImage(image));
        }
        return _gsimages32;
      }
    }

    private static System.Windows.Forms.ImageList GetImageList32(System.IO.Stream imageStream)
    {
      System.Windows.Forms.ImageList images = new System.Windows.Forms.ImageList();
      images.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
      images.ImageSize = new System.Drawing.Size(32, 32);
      System.Drawing.Bitmap bm = new System.Drawing.Bitmap(imageStream);
      images.Images.AddStrip(bm);
      return images;
    }
  }
}
