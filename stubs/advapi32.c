/* Stand-in for Windows' advapi32.dll under Mono, where there is no Service Control Manager:
   SetServiceStatus prints the state that the service reports to stderr and succeeds. */
#include <stdio.h>

struct service_status
{
  int service_type, current_state, controls_accepted, win32_exit_code, specific_exit_code, check_point, wait_hint;
};

static const char *state_names[] = { "?", "SERVICE_STOPPED", "SERVICE_START_PENDING", "SERVICE_STOP_PENDING",
                                     "SERVICE_RUNNING", "SERVICE_CONTINUE_PENDING", "SERVICE_PAUSE_PENDING",
                                     "SERVICE_PAUSED" };

int SetServiceStatus(void *handle, struct service_status *status)
{
  int state = status->current_state;
  fprintf(stderr, "SetServiceStatus: %s\n", state_names[state >= 1 && state <= 7 ? state : 0]);
  return 1;
}
