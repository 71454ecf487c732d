/*
 * Stand-in for the Windows DLLs the front end calls (winmm.dll and user32.dll) on this machine.
 * Mono maps those DLL names to this library through the dllmaps in App.config.
 * winmm: timeSetEvent/timeKillEvent run a real periodic timer thread that calls the callback and,
 * as on Windows, does not keep the process alive.
 * user32: no input is ever reported, and the window and display calls do nothing and answer
 * "not done" (false, 0, DISP_CHANGE Failed = -1).
 */
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef void (*TimerCallback)(int id, int msg, void *user, int dw1, int dw2);

struct timer {
	int id;
	int delay;
	volatile int running;
	TimerCallback callback;
	void *user;
	pthread_t thread;
	struct timer *next;
};

static pthread_mutex_t timers_lock = PTHREAD_MUTEX_INITIALIZER;
static struct timer *timers = NULL;
static int next_id = 1;

int timeKillEvent(int id);

/* A Windows timer thread never keeps a process alive. A thread that calls into Mono stays known to
 * it as a background thread: sleeping outside managed code it holds up no collection, and at exit
 * the runtime's abort signal wakes it and it leaves at once. It makes no callback once the runtime
 * shuts down (a thread that calls in then is parked for good). Outside Mono the function is not
 * found and never asked. */
static int (*shutting_down)(void);

static void look_up_runtime(void)
{
	shutting_down = (int (*)(void))dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
}

static void *timer_loop(void *arg)
{
	struct timer *t = arg;
	struct timespec next;
	t->thread = pthread_self();
	clock_gettime(CLOCK_MONOTONIC, &next);
	while (t->running) {
		next.tv_nsec += (long)t->delay * 1000000L;
		while (next.tv_nsec >= 1000000000L) {
			next.tv_nsec -= 1000000000L;
			next.tv_sec++;
		}
		/* The runtime's signals wake the thread: one that stops it for a collection sends it back
		 * to sleep, the one that ends it at exit lets it leave. */
		while (clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL) == EINTR
		       && !(shutting_down != NULL && shutting_down()))
			;
		if (shutting_down != NULL && shutting_down())
			t->running = 0;
		if (t->running) {
			t->callback(t->id, 0, t->user, 0, 0);
		}
	}
	free(t);
	return NULL;
}

int timeSetEvent(int delay, int resolution, TimerCallback callback, void *user, int eventType)
{
	static pthread_once_t looked_up = PTHREAD_ONCE_INIT;
	struct timer *t = calloc(1, sizeof *t);
	pthread_once(&looked_up, look_up_runtime);
	if (t == NULL)
		return 0;
	t->delay = delay > 0 ? delay : 1;
	t->callback = callback;
	t->user = user;
	t->running = 1;
	pthread_mutex_lock(&timers_lock);
	t->id = next_id++;
	t->next = timers;
	timers = t;
	pthread_mutex_unlock(&timers_lock);
	if (pthread_create(&t->thread, NULL, timer_loop, t) != 0) {
		timeKillEvent(t->id);
		free(t);
		return 0;
	}
	pthread_detach(t->thread);
	return t->id;
}

int timeKillEvent(int id)
{
	struct timer *t = NULL;
	pthread_mutex_lock(&timers_lock);
	for (struct timer **p = &timers; *p != NULL; p = &(*p)->next) {
		if ((*p)->id == id) {
			t = *p;
			*p = t->next;
			break;
		}
	}
	pthread_mutex_unlock(&timers_lock);
	if (t == NULL)
		return 97; /* MMSYSERR_INVALPARAM */
	/* As on Windows without TIME_KILL_SYNCHRONOUS, a callback under way is not waited for (the
	 * caller may hold a lock that it waits on); the thread makes no further callback, ends its
	 * loop and frees the record. */
	t->running = 0;
	return 0;
}

int timeBeginPeriod(int msec) { return 0; }
int timeEndPeriod(int msec) { return 0; }

struct lastinputinfo { uint32_t cbSize; uint32_t dwTime; };

int GetLastInputInfo(struct lastinputinfo *info)
{
	info->dwTime = 0;
	return 1;
}

int SetForegroundWindow(void *hwnd) { return 0; }
void *GetForegroundWindow(void) { return NULL; }
uint32_t GetWindowThreadProcessId(void *hwnd, uint32_t *processId) { *processId = 0; return 0; }
void mouse_event(uint32_t flags, uint32_t dx, uint32_t dy, uint32_t buttons, uint32_t extra) { }
int GetWindowLong(void *hwnd, int index) { return 0; }
int SetWindowLong(void *hwnd, int index, int value) { return 0; }
int EnumDisplaySettings(const char *deviceName, int modeNum, void *devMode) { return 0; }
int ChangeDisplaySettings(void *devMode, int flags) { return -1; }
void *SendMessage(void *hwnd, int msg, void *wParam, void *lParam) { return NULL; }
