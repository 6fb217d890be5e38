/* Stand-in for the Windows user32.dll on Mono/Linux (built as libuser32.so beside the exe).
 * PostMessage posts the message into Mono's own Windows Forms queue for that window
 * (System.Windows.Forms.XplatUI.PostMessage, called through Mono's embedding API), so it
 * reaches the window's WndProc on the UI thread. It returns false for a handle that is no
 * window, or when Windows Forms is not loaded. The mono_* symbols come from the running
 * mono executable, so this library is not linked against libmono. */
#include <stdint.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

int32_t PostMessage(void *hWnd, uint32_t Msg, void *wParam, void *lParam)
{
	MonoImage *image;
	MonoClass *hwnd_class, *xplatui;
	MonoMethod *from_handle, *post;
	MonoObject *exc = NULL, *res;
	int32_t msg = (int32_t)Msg;
	void *args[4];

	if (hWnd == NULL || mono_domain_get() == NULL)
		return 0;
	/* Windows Forms not loaded: there can be no window. */
	image = mono_image_loaded("System.Windows.Forms");
	if (image == NULL)
		return 0;
	hwnd_class = mono_class_from_name(image, "System.Windows.Forms", "Hwnd");
	xplatui = mono_class_from_name(image, "System.Windows.Forms", "XplatUI");
	if (hwnd_class == NULL || xplatui == NULL)
		return 0;
	from_handle = mono_class_get_method_from_name(hwnd_class, "ObjectFromHandle", 1);
	post = mono_class_get_method_from_name(xplatui, "PostMessage", 4);
	if (from_handle == NULL || post == NULL)
		return 0;

	/* XplatUI.PostMessage (X11) queues a message for an unknown handle on the calling
	 * thread and returns true, so check first that the handle is a window. */
	args[0] = &hWnd;
	res = mono_runtime_invoke(from_handle, NULL, args, &exc);
	if (exc != NULL || res == NULL)
		return 0;

	args[0] = &hWnd;
	args[1] = &msg;
	args[2] = &wParam;
	args[3] = &lParam;
	exc = NULL;
	res = mono_runtime_invoke(post, NULL, args, &exc);
	if (exc != NULL || res == NULL)
		return 0;
	return *(MonoBoolean *)mono_object_unbox(res) ? 1 : 0;
}
