/*
 * Stand-in for the Windows functions that the module calls and the C library lacks (KERNEL32,
 * WS2_32 and msvcrt's _cexit), for a machine without Windows. Module1.dll.config maps the
 * Windows libraries here; what the C library has (htons, inet_addr, connect, malloc, ...) is
 * found through this library's own link to it.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define INFINITE 0xFFFFFFFFu
#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define INVALID_HANDLE_VALUE ((void *)-1)
#define CURRENT_THREAD ((void *)-2)

/* A handle is a mutex or an open file. */
struct handle {
	int fd;
	int is_mutex;
	pthread_mutex_t mutex;
};

void *EncodePointer(void *pointer)
{
	return (void *)((uintptr_t)pointer ^ (uintptr_t)0x5DEECE66DA3B1C27ull);
}

void *DecodePointer(void *pointer)
{
	return EncodePointer(pointer);
}

void *GetCurrentThread(void)
{
	return CURRENT_THREAD;
}

uint32_t GetCurrentThreadId(void)
{
	return (uint32_t)syscall(SYS_gettid);
}

/* An unnamed recursive mutex, owned at once when initialOwner is set. */
void *CreateMutexW(void *attributes, int initialOwner, const uint16_t *name)
{
	struct handle *h = calloc(1, sizeof *h);
	pthread_mutexattr_t attr;
	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&h->mutex, &attr);
	pthread_mutexattr_destroy(&attr);
	h->is_mutex = 1;
	if (initialOwner)
		pthread_mutex_lock(&h->mutex);
	return h;
}

/* The current-thread pseudo-handle never signals: the wait lasts the time given. */
uint32_t WaitForSingleObjectEx(void *object, uint32_t ms, int alertable)
{
	struct timespec deadline;
	if (object != CURRENT_THREAD && ms == INFINITE)
		return pthread_mutex_lock(&((struct handle *)object)->mutex) == 0 ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
	clock_gettime(CLOCK_REALTIME, &deadline);
	deadline.tv_sec += ms / 1000;
	deadline.tv_nsec += (long)(ms % 1000) * 1000000L;
	if (deadline.tv_nsec >= 1000000000L) {
		deadline.tv_sec++;
		deadline.tv_nsec -= 1000000000L;
	}
	if (object == CURRENT_THREAD) {
		while (clock_nanosleep(CLOCK_REALTIME, TIMER_ABSTIME, &deadline, NULL) == EINTR)
			;
		return WAIT_TIMEOUT;
	}
	return pthread_mutex_timedlock(&((struct handle *)object)->mutex, &deadline) == 0 ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

int ReleaseMutex(void *object)
{
	return pthread_mutex_unlock(&((struct handle *)object)->mutex) == 0;
}

int CloseHandle(void *object)
{
	struct handle *h = object;
	if (h == NULL || h == INVALID_HANDLE_VALUE)
		return 0;
	if (h->is_mutex)
		pthread_mutex_destroy(&h->mutex);
	else
		close(h->fd);
	free(h);
	return 1;
}

/*
 * Converts count bytes between two iconv encodings; a null output only measures. Each input unit
 * of unit bytes that is invalid or has no mapping becomes the replacement, as Windows converts
 * when no MB_ERR_INVALID_CHARS or WC_ERR_INVALID_CHARS flag is given.
 */
static int convert(const char *to, const char *from, const char *in, size_t count, char *out, size_t size,
	size_t unit, const char *replacement)
{
	char scratch[256];
	char *next_in = (char *)in, *next_out;
	size_t left_in = count, left_out, produced = 0, length = strlen(replacement);
	iconv_t cd = iconv_open(to, from);
	if (cd == (iconv_t)-1)
		return -1;
	while (left_in > 0) {
		next_out = out ? out + produced : scratch;
		left_out = out ? size - produced : sizeof scratch;
		size_t result = iconv(cd, &next_in, &left_in, &next_out, &left_out);
		produced += (size_t)(next_out - (out ? out + produced : scratch));
		if (result == (size_t)-1 && (errno == EILSEQ || errno == EINVAL) && (!out || size - produced >= length)) {
			if (out)
				memcpy(out + produced, replacement, length);
			produced += length;
			next_in += unit;
			left_in -= unit;
		} else if (result == (size_t)-1 && (errno != E2BIG || out)) {
			produced = (size_t)-1;
			break;
		}
	}
	iconv_close(cd);
	return (int)produced;
}

/* Code page 65001 is UTF-8; 0, the ANSI code page, is CP932. */
static const char *code_page(uint32_t page)
{
	return page == 65001u ? "UTF-8" : "CP932";
}

int MultiByteToWideChar(uint32_t page, uint32_t flags, const char *text, int count, uint16_t *unicode, int size)
{
	size_t bytes = count < 0 ? strlen(text) + 1 : (size_t)count;
	int produced = convert("UTF-16LE", code_page(page), text, bytes, (char *)(size ? unicode : NULL), (size_t)size * 2,
		1, "\xFD\xFF");
	return produced < 0 ? 0 : produced / 2;
}

int WideCharToMultiByte(uint32_t page, uint32_t flags, const uint16_t *unicode, int count, char *text, int size,
	const char *defaultChar, int *usedDefault)
{
	size_t length = 0;
	if (count < 0) {
		while (unicode[length] != 0)
			length++;
		length++;
	} else {
		length = (size_t)count;
	}
	int produced = convert(code_page(page), "UTF-16LE", (const char *)unicode, length * 2, size ? text : NULL, (size_t)size,
		2, page == 65001u ? "\xEF\xBF\xBD" : "?");
	return produced < 0 ? 0 : produced;
}

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define CREATE_ALWAYS 2u

void *CreateFileW(const uint16_t *path, uint32_t access, uint32_t share, void *attributes, uint32_t disposition,
	uint32_t flags, void *template_file)
{
	char name[4096];
	int produced = WideCharToMultiByte(65001u, 0u, path, -1, name, sizeof name, NULL, NULL);
	int mode = (access & GENERIC_READ) && (access & GENERIC_WRITE) ? O_RDWR : (access & GENERIC_WRITE) ? O_WRONLY : O_RDONLY;
	int fd = produced > 0 ? open(name, mode | (disposition == CREATE_ALWAYS ? O_CREAT | O_TRUNC : 0), 0644) : -1;
	if (fd < 0)
		return INVALID_HANDLE_VALUE;
	struct handle *h = calloc(1, sizeof *h);
	h->fd = fd;
	return h;
}

int ReadFile(void *file, void *buffer, uint32_t count, uint32_t *read_count, void *overlapped)
{
	ssize_t done = read(((struct handle *)file)->fd, buffer, count);
	if (read_count)
		*read_count = done < 0 ? 0u : (uint32_t)done;
	return done >= 0;
}

int WriteFile(void *file, const void *buffer, uint32_t count, uint32_t *written, void *overlapped)
{
	ssize_t done = write(((struct handle *)file)->fd, buffer, count);
	if (written)
		*written = done < 0 ? 0u : (uint32_t)done;
	return done >= 0;
}

int WSAStartup(uint16_t version, void *data)
{
	return 0;
}

int WSACleanup(void)
{
	return 0;
}

/* A Windows SOCKET is 64 bits wide, and INVALID_SOCKET is ~0. */
uint64_t ws2_socket(int family, int type, int protocol)
{
	int s = socket(family, type, protocol);
	return s < 0 ? ~0ull : (uint64_t)s;
}

int closesocket(uint64_t s)
{
	return close((int)s);
}

int ws2_send(uint64_t s, const char *buffer, int length, int flags)
{
	return (int)send((int)s, buffer, (size_t)length, flags | MSG_NOSIGNAL);
}

int ws2_recv(uint64_t s, char *buffer, int length, int flags)
{
	return (int)recv((int)s, buffer, (size_t)length, flags);
}

/* SOL_SOCKET, SO_SNDBUF and SO_RCVBUF carry Windows numbers. */
int ws2_setsockopt(uint64_t s, int level, int name, const char *value, int length)
{
	if (level == 0xFFFF) {
		level = SOL_SOCKET;
		name = name == 0x1001 ? SO_SNDBUF : name == 0x1002 ? SO_RCVBUF : name;
	}
	return setsockopt((int)s, level, name, value, (socklen_t)length);
}

void _cexit(void)
{
	fflush(NULL);
}
