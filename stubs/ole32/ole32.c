/* Stand-in for Windows' ole32 and its application activation manager, for machines that have
   neither. CoCreateInstance hands out the one activation manager; its ActivateApplication starts
   a placeholder process for the app (/bin/sleep 1) and gives back that process's id. */
#include <spawn.h>
#include <stdint.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)

extern char **environ;

typedef struct Manager Manager;

typedef struct
{
    int32_t (*QueryInterface)(Manager *self, const void *iid, void **instance);
    uint32_t (*AddRef)(Manager *self);
    uint32_t (*Release)(Manager *self);
    int32_t (*ActivateApplication)(Manager *self, const uint16_t *appUserModelId, const uint16_t *arguments, int32_t options, uint32_t *processId);
} ManagerMethods;

struct Manager
{
    const ManagerMethods *methods;
    uint32_t references;
};

static int32_t QueryInterface(Manager *self, const void *iid, void **instance)
{
    self->references++;
    *instance = self;
    return S_OK;
}

static uint32_t AddRef(Manager *self)
{
    return ++self->references;
}

static uint32_t Release(Manager *self)
{
    return --self->references;
}

static int32_t ActivateApplication(Manager *self, const uint16_t *appUserModelId, const uint16_t *arguments, int32_t options, uint32_t *processId)
{
    char *argv[] = { "/bin/sleep", "1", 0 };
    pid_t pid;
    if (posix_spawn(&pid, argv[0], 0, 0, argv, environ) != 0)
        return E_FAIL;
    *processId = (uint32_t)pid;
    return S_OK;
}

static const ManagerMethods methods = { QueryInterface, AddRef, Release, ActivateApplication };
static Manager manager = { &methods, 0 };

int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t context, const void *iid, void **instance)
{
    return QueryInterface(&manager, iid, instance);
}
