/*
 * Stand-in for gdi32.dll's StretchBlt under Mono. There, Graphics.GetHdc() hands out libgdiplus's
 * own graphics object, which holds its cairo context right after the backend id; the copy is done
 * with cairo, loaded at run time from the library libgdiplus itself uses. Only SRCCOPY is known.
 */
#include <dlfcn.h>
#include <stddef.h>

typedef struct { int backend; void *cairo; } GdipGraphics;

int StretchBlt(void *dest, int x_dest, int y_dest, int width_dest, int height_dest,
		void *src, int x_src, int y_src, int width_src, int height_src, int rop) {
	static void *cairo;
	if (!cairo) cairo = dlopen("libcairo.so.2", RTLD_NOW);
	if (!cairo || !dest || !src || !width_src || !height_src || rop != 0xCC0020) return 0;
	void *(*get_target)(void *) = dlsym(cairo, "cairo_get_target");
	void (*save)(void *) = dlsym(cairo, "cairo_save");
	void (*restore)(void *) = dlsym(cairo, "cairo_restore");
	void (*translate)(void *, double, double) = dlsym(cairo, "cairo_translate");
	void (*scale)(void *, double, double) = dlsym(cairo, "cairo_scale");
	void (*set_source_surface)(void *, void *, double, double) = dlsym(cairo, "cairo_set_source_surface");
	void (*set_operator)(void *, int) = dlsym(cairo, "cairo_set_operator");
	void (*rectangle)(void *, double, double, double, double) = dlsym(cairo, "cairo_rectangle");
	void (*fill)(void *) = dlsym(cairo, "cairo_fill");
	void (*flush)(void *) = dlsym(cairo, "cairo_surface_flush");
	void (*identity)(void *) = dlsym(cairo, "cairo_identity_matrix");
	void (*reset_clip)(void *) = dlsym(cairo, "cairo_reset_clip");

	void *to = ((GdipGraphics *)dest)->cairo;
	void *from = get_target(((GdipGraphics *)src)->cairo);
	flush(from);
	save(to);
	identity(to);
	reset_clip(to);
	/* Map the source rectangle onto the destination one; a negative size mirrors the picture. */
	translate(to, x_dest, y_dest);
	scale(to, (double)width_dest / width_src, (double)height_dest / height_src);
	translate(to, -x_src, -y_src);
	set_source_surface(to, from, 0, 0);
	set_operator(to, 1 /* CAIRO_OPERATOR_SOURCE */);
	rectangle(to, x_src, y_src, width_src, height_src);
	fill(to);
	restore(to);
	flush(get_target(to));
	return 1;
}
