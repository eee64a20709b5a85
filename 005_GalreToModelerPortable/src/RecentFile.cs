using System;
using System.Globalization;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;

namespace GalreTo.Modeler.Portable
{
    /// <summary>
    /// Class RecentFile
    /// </summary>
    public class RecentFile : System.IComparable
    {
        #region Fields

        private string _filePath;
        private int _order;
        #endregion

    #region Init

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentFile" /> class.
        /// </summary>
        public RecentFile()
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="RecentFile" /> class.
    /// </summary>
    /// <param name="menuItemCaption">The menu item caption.</param>
    /// <exception cref="System.ArgumentNullException"></exception>
    public RecentFile(string menuItemCaption)
    {
      if (menuItemCaption == null)
      {
        throw new ArgumentNullException("menuItemCaption");
      }

      // Captions carry a leading "&" mnemonic marker; it is stripped so the number parses.
      if (menuItemCaption.StartsWith("&"))
        menuItemCaption = menuItemCaption.Substring(1);

      int spaceIndex = menuItemCaption.IndexOf(' ');
      // A caption with no space is treated as a bare path with order 1.
      if (spaceIndex < 0)
      {
        _filePath = menuItemCaption;
        _order = 1;
        return;
      }
      // Everything after the first space is the path, so paths containing spaces survive.
      _filePath = menuItemCaption.Substring(spaceIndex + 1);
      // A number prefix that does not parse falls back to order 1, as in "&x C:\a" giving path
      // "C:\a", order 1.
      _order = ConvertUtilities.ToInt32(menuItemCaption.Substring(0, spaceIndex), 1, CultureInfo.CurrentCulture);
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets the menu item caption.
    /// </summary>
    /// <value>The menu item caption.</value>
    public string MenuItemCaption
    {
      get
      {
        // Produces the form the parsing constructor reads back, as in "&3 C:\a.xml".
        return "&" + _order + " " + _filePath;
      }
    }

    /// <summary>
    /// Gets or sets the order.
    /// </summary>
    /// <value>The order.</value>
    public int Order
    {
      get
      {
        return _order;
      }
      set
      {
        _order = value;
      }
    }

    /// <summary>
    /// Gets or sets the file path.
    /// </summary>
    /// <value>The file path.</value>
    public string FilePath
    {
      get
      {
        return _filePath;
      }
      set
      {
        _filePath = value;
      }
    }
    #endregion

    #region IComparable

    /// <summary>
    /// Compares to.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentException"></exception>
    public int CompareTo(object obj)
    {
      RecentFile rf = obj as RecentFile;
      if (rf == null)
      {
        // Comparing with null or a non-RecentFile throws rather than ordering it.
        throw new ArgumentException();
      }
      // Sorting is ascending by Order, so order 1 is the most recent.
      return Order.CompareTo(rf.Order);
    }
    #endregion
  }
}
