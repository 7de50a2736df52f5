#!/usr/bin/env python3
"""Writes the colouring scene's brush textures (src/Resources/Games/Colouring/Brushes): four round brushes, the same at half
size for low-memory devices, and a glitter stamp. LoadedDrawingArea takes a brush texel's blue channel as its coverage."""
import os, struct, zlib

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Resources', 'Games', 'Colouring', 'Brushes')

def png(path, size, inside):
    rows = b''
    for y in range(size):
        rows += b'\0' + b''.join(b'\xff\xff\xff\xff' if inside(x - (size - 1) / 2, y - (size - 1) / 2, size / 2) else b'\0\0\0\0' for x in range(size))
    chunk = lambda kind, data: struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    with open(path, 'wb') as f:
        f.write(b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', size, size, 8, 6, 0, 0, 0)) + chunk(b'IDAT', zlib.compress(rows)) + chunk(b'IEND', b''))

os.makedirs(OUT, exist_ok=True)
round_ = lambda dx, dy, r: dx * dx + dy * dy <= r * r
for i, size in enumerate((8, 16, 24, 32)):
    png(os.path.join(OUT, 'brush%d.png' % i), size, round_)
    png(os.path.join(OUT, 'brush%d_low.png' % i), size // 2, round_)
png(os.path.join(OUT, 'glitter0.png'), 8, lambda dx, dy, r: abs(dx) < 1 or abs(dy) < 1)
