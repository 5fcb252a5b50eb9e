/*
 * Stand-in for the Windows power-management library (powrprof.dll), which only Windows has.
 * It exports the registration and unregistration for suspend and resume notifications that
 * 388's NativeMethods imports. It keeps the recipient and hands back a registration handle; this
 * machine has no power events, so the callback is never called.
 */
typedef struct
{
    void *Callback;
    void *Context;
} DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS;

static DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS registered;

unsigned int PowerRegisterSuspendResumeNotification(unsigned int flags, DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS *recipient, void **registrationHandle)
{
    (void)flags;
    if (recipient == 0 || registrationHandle == 0)
    {
        return 87; /* ERROR_INVALID_PARAMETER */
    }

    registered = *recipient;
    *registrationHandle = &registered;
    return 0; /* ERROR_SUCCESS */
}

unsigned int PowerUnregisterSuspendResumeNotification(void *registrationHandle)
{
    if (registrationHandle != &registered)
    {
        return 87; /* ERROR_INVALID_PARAMETER */
    }

    registered.Callback = 0;
    return 0; /* ERROR_SUCCESS */
}
