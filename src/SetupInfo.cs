/*
 * Holds twelve settings for one setup entry as a mutable struct implementing ISetupInfo. The
 * constructor assigns each argument to its backing field, and each property reads or replaces one
 * field, with no checks.
 */
using System;

namespace SELLALIN
{
#region MultiLang - Setup Dialog 
  /// <summary>
  /// As a struct, it is copied on assignment, so a setter called on a copy leaves the original
  /// unchanged. Files is the exception, because both copies refer to the same array.
  /// </summary>
  public struct SetupInfo : ISetupInfo
  {
    /// <summary>
    /// The source and target arguments are stored as SourceName and TargetName. Null strings or a
    /// null files array are kept as given.
    /// </summary>
    public SetupInfo(
      string productKey,
      string productName,
      string displayName,
      string version,
      string url,
      string file,
      string args,
      string source,
      string target,
      string type,
      int order,
      string[] files
    )
    {
      _productKey = productKey;
      _productName = productName;
      _displayName = displayName;
      _version = version;
      _url = url;
      _file = file;
      _args = args;
      _sourceName = source;
      _targetName = target;
      _type = type;
      _order = order;
      _files = files;
    }
    private string _productKey;
    public string ProductKey
    {
      get { return _productKey; }
      set { _productKey = value; }
    }
    private string _productName;
    public string ProductName
    {
      get { return _productName; }
      set { _productName = value; }
    }
    private string _displayName;
    public string DisplayName
    {
      get { return _displayName; }
      set { _displayName = value; }
    }
    private string _version;
    public string Version
    {
      get { return _version; }
      set { _version = value; }
    }
    private string _url;
    public string Url
    {
      get { return _url; }
      set { _url = value; }
    }
    private string _file;
    public string File
    {
      get { return _file; }
      set { _file = value; }
    }
    private string _args;
    public string Args
    {
      get { return _args; }
      set { _args = value; }
    }
    private string _sourceName;
    public string SourceName
    {
      get { return _sourceName; }
      set { _sourceName = value; }
    }
    private string _targetName;
    public string TargetName
    {
      get { return _targetName; }
      set { _targetName = value; }
    }
    private string _type;
    public string Type
    {
      get { return _type; }
      set { _type = value; }
    }
    /// <summary>
    /// Order is a plain int; nothing here checks its range or sorts by it.
    /// </summary>
    private int _order;
    public int Order
    {
      get { return _order; }
      set { _order = value; }
    }
    /// <summary>
    /// The getter returns the stored array itself, so changing its elements changes this entry and
    /// every copy of it.
    /// </summary>
    private string[] _files;
    public string[] Files
    {
      get { return _files; }
      set { _files = value; }
    }
  }
#endregion MultiLang - Setup Dialog 
}
