/*
 * Stand-in for the Windows user32.dll and kernel32.dll functions that ZalsaTro declares
 * (WinApi, and DbgUtils in ControlPaintEx), for Mono on Linux, where those DLLs do not exist.
 * Windows is the host there and is not rebuilt: the process and thread ids are the real ones,
 * the window calls are plain answers for a desktop that tells nothing about its windows
 * (no foreground window, nothing minimized, no key toggled). ZalsaTro.dll.config maps the
 * DLL names to this library.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

void *GetForegroundWindow(void) { return 0; }

uint32_t GetWindowThreadProcessId(void *hwnd, uint32_t *processId)
{
	/* no window is known, so it belongs to no process or thread */
	if (processId) *processId = 0;
	return 0;
}

uint32_t GetCurrentProcessId(void) { return (uint32_t)getpid(); }

uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

int AttachThreadInput(uint32_t idAttach, uint32_t idAttachTo, int attach) { return 1; }

int SetForegroundWindow(void *hwnd) { return 1; }

int GetSystemMetrics(int index)
{
	switch (index) {
	case 2:  /* SM_CXVSCROLL */
	case 3:  /* SM_CYHSCROLL */
		return 17;
	}
	return 0;
}

int IsIconic(void *hwnd) { return 0; }

int GetWindowRect(void *hwnd, RECT *rect) { return 0; }

short GetKeyState(int virtKey) { return 0; }
