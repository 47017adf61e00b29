// Stand-in for opencv_world420.dll, the image library that CPDFConverter.InitLibrary loads before the
// conversion engine on 64-bit systems (the OCR path of the engine uses it). Nothing in it is called by
// the SDK itself, so the stand-in only has to be a loadable library.
extern "C" int opencv_world420_standin() { return 0; }
