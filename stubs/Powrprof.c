/*
 * Stand-in for Windows' Powrprof.dll (power notifications), built by the build as libPowrprof.so.
 * The simulated machine sleeps and wakes when a run writes "suspend" or "resume" into the file named by the
 * environment variable SIMULATED_MACHINE_POWER: the registered callback then gets PBT_APMSUSPEND (4), or
 * PBT_APMRESUMEAUTOMATIC (18) and PBT_APMRESUMESUSPEND (7), and the file is removed.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int (*notify_callback)(void *context, int type, void *setting);

typedef struct {
    notify_callback callback;
    void *context;
} subscribe_parameters;

static subscribe_parameters recipient;

/* Calls the callback from a thread of its own: the runtime attaches a thread that calls into it, and a thread that
   stays attached would keep the program from exiting. */
static void *deliver(void *state)
{
    if (strncmp(state, "suspend", 7) == 0) {
        recipient.callback(recipient.context, 4, NULL);
    } else if (strncmp(state, "resume", 6) == 0) {
        recipient.callback(recipient.context, 18, NULL);
        recipient.callback(recipient.context, 7, NULL);
    }

    return NULL;
}

static void *watch(void *unused)
{
    const char *path = getenv("SIMULATED_MACHINE_POWER");
    char state[16];

    for (;;) {
        FILE *file = path ? fopen(path, "r") : NULL;
        if (file) {
            size_t n = fread(state, 1, sizeof state - 1, file);
            fclose(file);
            if (n > 0) { /* else created but not written yet */
                remove(path);
                state[n] = 0;
                pthread_t thread;
                if (pthread_create(&thread, NULL, deliver, state) == 0) {
                    pthread_join(thread, NULL);
                }
            }
        }
        usleep(200000);
    }

    return NULL;
}

unsigned int PowerRegisterSuspendResumeNotification(unsigned int flags, subscribe_parameters *parameters, void **handle)
{
    pthread_t thread;

    recipient = *parameters;
    *handle = &recipient;

    return pthread_create(&thread, NULL, watch, NULL);
}

unsigned int PowerSettingRegisterNotification(void *setting, unsigned int flags, subscribe_parameters *parameters, void **handle)
{
    *handle = &recipient;

    return 0;
}
