/// <summary>
/// Callback that receives the parser plus the start offset and length of one line.
/// </summary>
internal delegate void LineHandler(Parser parser, int lineStart, int lineLength);
