// Stand-in for the native PDF engine GalleFen.dll: page organising (insert with image, remove, move, import).
#include "common.h"

bool insert_page_image(Doc* d, QPDFObjectHandle page, const std::string& imagePath, const unsigned char* data, int mode) {
    return false;
}
