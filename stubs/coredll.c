/*
 * Stand-in for Windows CE's coredll.dll, built into libcoredll.so, which Mono loads in its place.
 * Only the members that deltaTimer calls: the registry (kept in a plain text file, see
 * registry_file), PlaySound (for the device's speaker), SystemIdleTimerReset (for the device's
 * power manager), CreateProcess and CloseHandle.
 *
 * The registry file holds a line for each key, "root<TAB>path", and for each value,
 * "root<TAB>path<TAB>name<TAB>type<TAB>hex bytes".
 */
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>

extern char **environ;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234

/* An open key; a handle is its index plus one. */
typedef struct
{
  uint32_t root;
  char *path;
} Key;

static Key *keys;
static uint32_t key_count;

/* $COREDLL_REGISTRY, else .coredll-registry in the home directory. */
static const char *registry_file (void)
{
  static char path[4096];
  const char *env = getenv ("COREDLL_REGISTRY");

  if (env != NULL && *env != '\0')
    return env;
  snprintf (path, sizeof path, "%s/.coredll-registry", getenv ("HOME") ? getenv ("HOME") : ".");
  return path;
}

/* Reads the whole registry file; an absent file reads as empty. The caller frees the text. */
static char *read_registry (void)
{
  FILE *file = fopen (registry_file (), "r");
  char *text;
  long size = 0;

  if (file != NULL)
  {
    fseek (file, 0, SEEK_END);
    size = ftell (file);
    rewind (file);
  }
  text = calloc (size + 1, 1);
  if (file != NULL)
  {
    size = fread (text, 1, size, file);
    text[size] = '\0';
    fclose (file);
  }
  return text;
}

/* Finds the line that starts with prefix, or NULL. */
static const char *find_line (const char *text, const char *prefix)
{
  size_t length = strlen (prefix);
  const char *line = text;

  while (*line != '\0')
  {
    if (strncmp (line, prefix, length) == 0)
      return line;
    line = strchr (line, '\n');
    if (line == NULL)
      break;
    line++;
  }
  return NULL;
}

/* Writes text back without the line that starts with drop (if any), then appends add. */
static void write_registry (const char *text, const char *drop, const char *add)
{
  char temp[4200];
  FILE *file;
  const char *line = text;
  size_t length = strlen (drop);

  snprintf (temp, sizeof temp, "%s.new", registry_file ());
  file = fopen (temp, "w");
  if (file == NULL)
    return;
  while (*line != '\0')
  {
    const char *end = strchr (line, '\n');
    size_t size = end ? (size_t)(end - line + 1) : strlen (line);

    if (length == 0 || strncmp (line, drop, length) != 0)
      fwrite (line, 1, size, file);
    line += size;
  }
  fputs (add, file);
  fclose (file);
  rename (temp, registry_file ());
}

static uint32_t new_handle (uint32_t root, const char *path)
{
  uint32_t i;

  for (i = 0; i < key_count && keys[i].path != NULL; i++)
    ;
  if (i == key_count)
    keys = realloc (keys, ++key_count * sizeof (Key));
  keys[i].root = root;
  keys[i].path = strdup (path);
  return i + 1;
}

/* Is there a key line for root and path? RegCreateKeyExW writes one before any value. */
static int key_exists (const char *text, uint32_t root, const char *path)
{
  char prefix[4200];

  snprintf (prefix, sizeof prefix, "%08x\t%s\n", root, path);
  return find_line (text, prefix) != NULL;
}

int RegOpenKeyExW (uint32_t root, const char *path, int reserved0, int reserved1, uint32_t *handle)
{
  char *text = read_registry ();
  int exists = key_exists (text, root, path);

  free (text);
  if (!exists)
    return ERROR_FILE_NOT_FOUND;
  *handle = new_handle (root, path);
  return 0;
}

int RegCreateKeyExW (uint32_t root, const char *path, int reserved0, const char *class_, int reserved1,
    int reserved2, int reserved3, uint32_t *handle, int *disposition)
{
  char *text = read_registry ();
  char line[4200];

  if (!key_exists (text, root, path))
  {
    snprintf (line, sizeof line, "%08x\t%s\n", root, path);
    write_registry (text, "", line);
  }
  free (text);
  *handle = new_handle (root, path);
  return 0;
}

/* The start of the line that holds the value name under the key of handle. */
static void value_prefix (char *prefix, size_t size, uint32_t handle, const char *name)
{
  snprintf (prefix, size, "%08x\t%s\t%s\t", keys[handle - 1].root, keys[handle - 1].path, name);
}

int RegSetValueExW (uint32_t handle, const char *name, int reserved0, int type, const uint8_t *data,
    int length)
{
  char *text = read_registry ();
  char prefix[4200];
  char *line;
  size_t used;
  int i;

  value_prefix (prefix, sizeof prefix, handle, name);
  line = malloc (strlen (prefix) + 16 + 2*length);
  used = sprintf (line, "%s%d\t", prefix, type);
  for (i = 0; i < length; i++)
    used += sprintf (line + used, "%02x", data[i]);
  strcpy (line + used, "\n");
  write_registry (text, prefix, line);
  free (line);
  free (text);
  return 0;
}

int RegQueryValueExW (uint32_t handle, const char *name, int reserved0, int *type, uint8_t *data,
    int *length)
{
  char *text = read_registry ();
  char prefix[4200];
  const char *line;
  const char *hex;
  int size = 0;
  int i;
  unsigned int byte;

  value_prefix (prefix, sizeof prefix, handle, name);
  line = find_line (text, prefix);
  if (line == NULL)
  {
    free (text);
    return ERROR_FILE_NOT_FOUND;
  }
  *type = atoi (line + strlen (prefix));
  hex = strchr (line + strlen (prefix), '\t') + 1;
  while (hex[2*size] != '\n' && hex[2*size] != '\0')
    size++;
  if (data != NULL)
  {
    if (*length < size)
    {
      *length = size;
      free (text);
      return ERROR_MORE_DATA;
    }
    for (i = 0; i < size; i++)
    {
      sscanf (hex + 2*i, "%2x", &byte);
      data[i] = (uint8_t)byte;
    }
  }
  *length = size;
  free (text);
  return 0;
}

int RegCloseKey (uint32_t handle)
{
  free (keys[handle - 1].path);
  keys[handle - 1].path = NULL;
  return 0;
}

int PlaySound (const char *name, void *module, int flags)
{
  fprintf (stderr, "PlaySound %s\n", name);
  return 1;
}

void SystemIdleTimerReset (void)
{
  fprintf (stderr, "SystemIdleTimerReset\n");
}

/* Fills ProcessInfo: hProcess, hThread, then ProcessId, ThreadId. */
typedef struct
{
  void *process;
  void *thread;
  int process_id;
  int thread_id;
} ProcessInfo;

void *CreateProcess (const char *image, const char *command_line, void *process_attributes,
    void *thread_attributes, int inherit_handles, int creation_flags, void *environment,
    void *current_directory, void *startup_info, ProcessInfo *info)
{
  char *argv[] = { (char *)image, (char *)command_line, NULL };
  pid_t pid;

  if (posix_spawnp (&pid, image, NULL, NULL, argv, environ) != 0)
    return NULL;
  if (info != NULL)
    info->process_id = pid;
  return (void *)1;
}

/* CreateProcess hands out no process or thread handles, so there is none to release. */
int CloseHandle (void *handle)
{
  return handle != NULL;
}
