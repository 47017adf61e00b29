// Stand-in for the native PDF engine GalleFen.dll: what its parts share for images: image XObjects made from pixels or
// JPEG/PNG files, and read back as pixels; files read and written.
#pragma once
#include "common.h"

// The bytes of a file ("" when it can't be read).
std::string read_file(const std::string& path);
// An image XObject (8 bits per sample) holding `data` unfiltered, in a colour space such as /DeviceRGB.
QPDFObjectHandle image_stream(QPDF& q, const std::string& data, int width, int height, const char* colorSpace);
// An image XObject from 32-bit BGRA pixels (as Format32bppArgb); the alpha becomes its /SMask unless all is opaque.
QPDFObjectHandle image_from_bgra(QPDF& q, const unsigned char* bgra, int width, int height);
// JPEG files are kept as they are (DCTDecode), PNG files are decoded; no stream for any other file.
QPDFObjectHandle image_from_file(QPDF& q, const std::string& path);
// Such an image with the mask file `smaskPath` (if any: a PNG whose grey, its red samples, is the alpha) as its /SMask.
QPDFObjectHandle image_from_files(QPDF& q, const std::string& path, const std::string& smaskPath);
// The BGRA pixels of the bytes of a PNG file (8 bits, not interlaced: grey, RGB, palette with tRNS, with alpha).
bool png_pixels(const std::string& png, int& width, int& height, std::string& bgra);
// Samples per pixel of an 8-bit gray, RGB or CMYK image XObject (1, 3, 4); 0 for any other kind.
int image_components(QPDFObjectHandle image);
// The BGRA pixels of an image XObject: gray, RGB, CMYK or indexed, 1 to 16 bits, or an image mask (its /SMask as the alpha).
bool image_pixels(QPDFObjectHandle image, int& width, int& height, std::string& bgra);
// A PNG file (RGBA, 8 bits per sample) of BGRA pixels.
bool write_png(const std::string& path, int width, int height, const std::string& bgra);
