/* Stand-in for the app's native library, which is the maker's and can't be had here.
 * It exports the four functions that NativeBridge binds to, with the signatures that
 * NativeBridge.BuildType declares: create, compute, decode into three buffers, free.
 * Each handle keeps its own state; compute changes it and decode derives its texts from it. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { double seed; char text[40]; } bridge_state;
typedef struct { bridge_state *state; } bridge_handle;

static uint64_t mix(uint64_t x)
{
    x += 0x9e3779b97f4a7c15ULL;
    x = (x ^ (x >> 30)) * 0xbf58476d1ce4e5b9ULL;
    x = (x ^ (x >> 27)) * 0x94d049bb133111ebULL;
    return x ^ (x >> 31);
}

static uint64_t part(const bridge_state *state, int index)
{
    uint64_t bits = (uint64_t)(int64_t)(state->seed * 1000.0);
    return mix(bits * 4 + (uint64_t)index);
}

bridge_handle bridge_create(void)
{
    bridge_handle handle;
    handle.state = calloc(1, sizeof(bridge_state));
    handle.state->seed = 1.0;
    return handle;
}

double bridge_compute(bridge_handle handle, double first, double second)
{
    handle.state->seed = handle.state->seed * 31.0 + first * 7.0 + second + 1.0;
    return handle.state->seed;
}

char *bridge_decode(bridge_handle handle, char *first, char *second, char *third)
{
    snprintf(first, 17, "%016llx", (unsigned long long)part(handle.state, 1));
    snprintf(second, 17, "%016llx", (unsigned long long)part(handle.state, 2));
    snprintf(third, 17, "%016llx", (unsigned long long)part(handle.state, 3));
    snprintf(handle.state->text, sizeof handle.state->text, "%016llx", (unsigned long long)part(handle.state, 0));
    return handle.state->text;
}

void bridge_free(bridge_handle handle)
{
    free(handle.state);
}
