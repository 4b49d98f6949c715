using System;

namespace PrintService.JSON
{
  /// <summary>
  /// Parsing Error which occur due to bad json format.
  /// </summary>
  public class ParseError : Exception
  {
    /// <summary>
    /// Position supplied by whoever raised the error, kept for reporting.
    /// </summary>
    public readonly int Position;

    public ParseError(string message, int position) : base(message)
    {
      Position = position;
    }
  }
}
