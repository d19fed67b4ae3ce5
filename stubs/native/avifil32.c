/*
 * Stand-in for avifil32.dll, the Windows AVI file API: the entry points PraToAvi calls, writing a
 * plain RIFF AVI 1.0 file (hdrl with avih and one strl per stream, movi, idx1). Files and streams
 * are handed out as small int ids. The data of each stream stays with its file, and the file is
 * written out when it is released. There is no codec: the save options answer "uncompressed" and a
 * "compressed" stream passes its data straight to its source.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_FILES 16
#define MAX_STREAMS 64
#define MAX_FILE_STREAMS 8
#define AVIERR_BADHANDLE ((int)0x80044066)
#define AVIERR_FILEOPEN ((int)0x80044068)
#define AVIERR_MEMORY ((int)0x80044067)
#define AVIIF_KEYFRAME 0x10

typedef struct { uint32_t ckid, flags, offset, size; } IndexEntry;

typedef struct {
	uint32_t type, handler, flags;
	uint16_t priority, language;
	uint32_t initial_frames, scale, rate, start, length, suggested, quality, sample_size;
	int32_t frame[4];
	unsigned char *format;
	int format_size;
} StreamData;

typedef struct {
	int used;
	char *path;
	FILE *movi;               /* the data chunks, in order */
	uint32_t movi_size;       /* bytes in movi after the 'movi' fourcc */
	StreamData streams[MAX_FILE_STREAMS];
	int stream_count;
	IndexEntry *index;
	int index_count, index_capacity;
} AviFile;

typedef struct { int used, refs, file, number, source; } StreamHandle;

static AviFile files[MAX_FILES];
static StreamHandle handles[MAX_STREAMS];

void AVIFileInit(void) {}
void AVIFileExit(void) {}

static AviFile *file_of(int id) {
	return (id >= 1 && id <= MAX_FILES && files[id - 1].used) ? &files[id - 1] : NULL;
}

/* The stream that data written to this handle reaches: a compressed handle forwards to its source. */
static StreamHandle *stream_of(int id) {
	while (id >= 1 && id <= MAX_STREAMS && handles[id - 1].used) {
		if (!handles[id - 1].source) return &handles[id - 1];
		id = handles[id - 1].source;
	}
	return NULL;
}

static char *utf16_to_utf8(const uint16_t *s) {
	size_t n = 0;
	while (s[n]) n++;
	char *out = malloc(n * 3 + 1), *p = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) *p++ = c;
		else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
		else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
	}
	*p = 0;
	return out;
}

int AVIFileOpenW(int32_t *pfile, const uint16_t *name, int mode, int handler) {
	for (int i = 0; i < MAX_FILES; i++) {
		if (files[i].used) continue;
		AviFile *f = &files[i];
		memset(f, 0, sizeof *f);
		f->path = utf16_to_utf8(name);
		FILE *probe = fopen(f->path, "wb");   /* the file is created now, as the API does */
		f->movi = tmpfile();
		if (!probe || !f->movi) {
			if (probe) fclose(probe);
			if (f->movi) fclose(f->movi);
			free(f->path);
			return AVIERR_FILEOPEN;
		}
		fclose(probe);
		f->used = 1;
		*pfile = i + 1;
		return 0;
	}
	return AVIERR_MEMORY;
}

static uint32_t rd32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* psi is an AVISTREAMINFOW (204 bytes). */
int AVIFileCreateStreamW(int file, int32_t *pavi, const unsigned char *psi) {
	AviFile *f = file_of(file);
	if (!f || f->stream_count == MAX_FILE_STREAMS) return AVIERR_BADHANDLE;
	for (int i = 0; i < MAX_STREAMS; i++) {
		if (handles[i].used) continue;
		StreamData *s = &f->streams[f->stream_count];
		memset(s, 0, sizeof *s);
		s->type = rd32(psi); s->handler = rd32(psi + 4); s->flags = rd32(psi + 8);
		s->priority = psi[16] | psi[17] << 8; s->language = psi[18] | psi[19] << 8;
		s->scale = rd32(psi + 20); s->rate = rd32(psi + 24); s->start = rd32(psi + 28);
		s->initial_frames = rd32(psi + 36); s->suggested = rd32(psi + 40);
		s->quality = rd32(psi + 44); s->sample_size = rd32(psi + 48);
		for (int k = 0; k < 4; k++) s->frame[k] = (int32_t)rd32(psi + 52 + 4 * k);
		handles[i] = (StreamHandle){ 1, 1, file, f->stream_count++, 0 };
		*pavi = i + 1;
		return 0;
	}
	return AVIERR_MEMORY;
}

int AVIStreamSetFormat(int pavi, int pos, const void *format, int size) {
	StreamHandle *h = stream_of(pavi);
	if (!h || !file_of(h->file) || size < 0) return AVIERR_BADHANDLE;
	StreamData *s = &files[h->file - 1].streams[h->number];
	free(s->format);
	s->format = malloc(size);
	memcpy(s->format, format, size);
	s->format_size = size;
	return 0;
}

static void put32(FILE *out, uint32_t v) { unsigned char b[4] = { v, v >> 8, v >> 16, v >> 24 }; fwrite(b, 1, 4, out); }
static void put16(FILE *out, uint16_t v) { unsigned char b[2] = { v, v >> 8 }; fwrite(b, 1, 2, out); }
static void putcc(FILE *out, const char *cc) { fwrite(cc, 1, 4, out); }

int AVIStreamWrite(int pavi, int start, int samples, const void *buffer, int size, int flags,
		int32_t *samples_written, int32_t *bytes_written) {
	StreamHandle *h = stream_of(pavi);
	AviFile *f = h ? file_of(h->file) : NULL;
	if (!f) return AVIERR_BADHANDLE;
	StreamData *s = &f->streams[h->number];
	if (size > 0) {
		char ckid[5];
		snprintf(ckid, sizeof ckid, "%02d%s", h->number, s->type == 0x73646976 ? "db" : "wb");
		if (f->index_count == f->index_capacity) {
			f->index_capacity = f->index_capacity ? f->index_capacity * 2 : 256;
			f->index = realloc(f->index, f->index_capacity * sizeof *f->index);
		}
		/* Offsets count from the 'movi' fourcc; every uncompressed chunk is a key frame. */
		f->index[f->index_count++] = (IndexEntry){ rd32((unsigned char *)ckid), AVIIF_KEYFRAME, 4 + f->movi_size, (uint32_t)size };
		putcc(f->movi, ckid);
		put32(f->movi, size);
		fwrite(buffer, 1, size, f->movi);
		if (size & 1) fputc(0, f->movi);
		f->movi_size += 8 + size + (size & 1);
		if ((uint32_t)size > s->suggested) s->suggested = size;
	}
	s->length += samples;
	if (samples_written) *samples_written = samples;
	if (bytes_written) *bytes_written = size;
	return 0;
}

int AVIStreamRelease(int pavi) {
	if (pavi < 1 || pavi > MAX_STREAMS || !handles[pavi - 1].used) return 0;
	StreamHandle *h = &handles[pavi - 1];
	int left = --h->refs;
	if (left <= 0) {
		int source = h->source;
		memset(h, 0, sizeof *h);
		if (source) AVIStreamRelease(source);
	}
	return left < 0 ? 0 : left;
}

/* No dialog: every stream is kept uncompressed. The blocks are AVICOMPRESSOPTIONS the caller owns. */
int AVISaveOptions(void *window, int flags, int count, const int32_t *streams, void **options) {
	for (int i = 0; i < count; i++) {
		StreamHandle *h = stream_of(streams[i]);
		if (!h) return 0;
		uint32_t *o = options[i];
		o[0] = files[h->file - 1].streams[h->number].type;
		o[1] = 0;   /* fccHandler 0: no compressor */
	}
	return 1;
}

int AVISaveOptionsFree(int count, void **options) { return 0; }

int AVIMakeCompressedStream(int32_t *compressed, int source, const void *options, const void *clsid) {
	if (!stream_of(source)) return AVIERR_BADHANDLE;
	for (int i = 0; i < MAX_STREAMS; i++) {
		if (handles[i].used) continue;
		handles[i] = handles[source - 1];
		handles[i].refs = 1;
		handles[i].source = source;
		handles[source - 1].refs++;
		*compressed = i + 1;
		return 0;
	}
	return AVIERR_MEMORY;
}

static void write_file(AviFile *f, FILE *out) {
	int n = f->stream_count;
	uint32_t strl_sizes[MAX_FILE_STREAMS], hdrl_size = 4 + 8 + 56;
	for (int i = 0; i < n; i++) {
		int fs = f->streams[i].format_size;
		strl_sizes[i] = 4 + 8 + 56 + 8 + fs + (fs & 1);
		hdrl_size += 8 + strl_sizes[i];
	}
	uint32_t riff_size = 4 + 8 + hdrl_size + 8 + 4 + f->movi_size + 8 + 16 * f->index_count;
	putcc(out, "RIFF"); put32(out, riff_size); putcc(out, "AVI ");
	putcc(out, "LIST"); put32(out, hdrl_size); putcc(out, "hdrl");

	/* avih: timing and size come from the first video stream, if any */
	StreamData *video = NULL;
	uint32_t max_bytes = 0, suggested = 0;
	for (int i = 0; i < n; i++) {
		StreamData *s = &f->streams[i];
		if (!video && s->type == 0x73646976) video = s;
		if (s->suggested > suggested) suggested = s->suggested;
		if (s->scale) max_bytes += (uint32_t)((uint64_t)s->suggested * s->rate / s->scale);
	}
	putcc(out, "avih"); put32(out, 56);
	put32(out, video && video->rate ? (uint32_t)(1000000ULL * video->scale / video->rate) : 0);
	put32(out, max_bytes); put32(out, 0); put32(out, 0x10 /* AVIF_HASINDEX */);
	put32(out, video ? video->length : (n ? f->streams[0].length : 0));
	put32(out, 0); put32(out, n); put32(out, suggested);
	put32(out, video ? video->frame[2] - video->frame[0] : 0);
	put32(out, video ? video->frame[3] - video->frame[1] : 0);
	for (int k = 0; k < 4; k++) put32(out, 0);

	for (int i = 0; i < n; i++) {
		StreamData *s = &f->streams[i];
		putcc(out, "LIST"); put32(out, strl_sizes[i]); putcc(out, "strl");
		putcc(out, "strh"); put32(out, 56);
		put32(out, s->type); put32(out, s->handler); put32(out, s->flags);
		put16(out, s->priority); put16(out, s->language);
		put32(out, s->initial_frames); put32(out, s->scale); put32(out, s->rate);
		put32(out, s->start); put32(out, s->length); put32(out, s->suggested);
		put32(out, s->quality); put32(out, s->sample_size);
		for (int k = 0; k < 4; k++) put16(out, (uint16_t)s->frame[k]);
		putcc(out, "strf"); put32(out, s->format_size);
		if (s->format_size) fwrite(s->format, 1, s->format_size, out);
		if (s->format_size & 1) fputc(0, out);
	}

	putcc(out, "LIST"); put32(out, 4 + f->movi_size); putcc(out, "movi");
	rewind(f->movi);
	char buffer[65536];
	size_t got;
	while ((got = fread(buffer, 1, sizeof buffer, f->movi)) > 0) fwrite(buffer, 1, got, out);

	putcc(out, "idx1"); put32(out, 16 * f->index_count);
	for (int i = 0; i < f->index_count; i++) {
		put32(out, f->index[i].ckid); put32(out, f->index[i].flags);
		put32(out, f->index[i].offset); put32(out, f->index[i].size);
	}
}

int AVIFileRelease(int file) {
	AviFile *f = file_of(file);
	if (!f) return 0;
	FILE *out = fopen(f->path, "wb");
	int result = 0;
	if (out) { write_file(f, out); if (fclose(out)) result = AVIERR_FILEOPEN; }
	else result = AVIERR_FILEOPEN;
	fclose(f->movi);
	for (int i = 0; i < f->stream_count; i++) free(f->streams[i].format);
	free(f->index);
	free(f->path);
	memset(f, 0, sizeof *f);
	return result;
}
