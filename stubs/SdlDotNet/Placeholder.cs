namespace SdlDotNet { }
