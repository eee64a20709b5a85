/// <summary>
/// Callback receiving the parser plus start and length of a parsed line.
/// </summary>
internal delegate void LineParsedHandler(SourceParser parser, int lineStart, int lineLength);
