/*
 * Stand-in for the thread message queue of user32.dll, the Win32 calls the AMS link (011) makes:
 * PeekMessage and TranslateMessage/DispatchMessage in the AMS channels' wait loops, GetMessage and
 * PostThreadMessage in the COM server's message loop (SOLRELIO.DortaTro.COMServer). Each thread has
 * its own queue of thread messages (no windows exist here): PostThreadMessage appends to the queue
 * of the thread with that ID (the low 32 bits of pthread_self, the ID that
 * AppDomain.GetCurrentThreadId gives under Mono), PeekMessage takes (PM_REMOVE) or looks
 * at the first message without waiting, GetMessage waits for one and answers 0 for WM_QUIT.
 * A thread message has no window procedure, so DispatchMessage does nothing and returns 0, and
 * TranslateMessage, which only turns key messages into character messages, returns 0.
 *
 * Built as libuser32.so, which Mono finds for the DllImport name "user32.dll":
 *   gcc -shared -fPIC -pthread -o <output dir>/libuser32.so user32.c
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>

#define WM_QUIT 0x0012
#define PM_REMOVE 0x0001

typedef struct {
    intptr_t hwnd;
    uint32_t message;
    uintptr_t wParam;
    intptr_t lParam;
    uint32_t time;
    int32_t x, y;
} MSG;

typedef struct message_node {
    MSG msg;
    struct message_node *next;
} MESSAGE_NODE;

typedef struct queue {
    uint32_t thread_id;
    MESSAGE_NODE *head, *tail;
    pthread_cond_t arrived;
    struct queue *next;
} QUEUE;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static QUEUE *queues;

static uint32_t current_thread_id(void)
{
    return (uint32_t)(uintptr_t)pthread_self();
}

/* The queue of the thread; created on first use. Called with the lock held. */
static QUEUE *queue_of(uint32_t thread_id)
{
    QUEUE *q;
    for (q = queues; q; q = q->next)
        if (q->thread_id == thread_id)
            return q;
    q = calloc(1, sizeof(QUEUE));
    if (!q)
        return 0;
    q->thread_id = thread_id;
    pthread_cond_init(&q->arrived, 0);
    q->next = queues;
    queues = q;
    return q;
}

static int in_filter(const MSG *msg, uint32_t min, uint32_t max)
{
    return (min == 0 && max == 0) || (msg->message >= min && msg->message <= max);
}

/* Takes (or copies) the first message within the filter; 1 when there was one. Lock held. */
static int take(QUEUE *q, MSG *out, uint32_t min, uint32_t max, int remove)
{
    MESSAGE_NODE *prev = 0, *node;
    for (node = q->head; node; prev = node, node = node->next) {
        if (!in_filter(&node->msg, min, max))
            continue;
        *out = node->msg;
        if (remove) {
            if (prev)
                prev->next = node->next;
            else
                q->head = node->next;
            if (q->tail == node)
                q->tail = prev;
            free(node);
        }
        return 1;
    }
    return 0;
}

int PeekMessage(MSG *msg, intptr_t hwnd, uint32_t min, uint32_t max, uint32_t remove)
{
    (void)hwnd;
    pthread_mutex_lock(&lock);
    QUEUE *q = queue_of(current_thread_id());
    int found = q && take(q, msg, min, max, remove & PM_REMOVE);
    pthread_mutex_unlock(&lock);
    return found;
}

int GetMessage(MSG *msg, intptr_t hwnd, uint32_t min, uint32_t max)
{
    (void)hwnd;
    pthread_mutex_lock(&lock);
    QUEUE *q = queue_of(current_thread_id());
    if (!q) {
        pthread_mutex_unlock(&lock);
        return -1;
    }
    while (!take(q, msg, min, max, 1))
        pthread_cond_wait(&q->arrived, &lock);
    pthread_mutex_unlock(&lock);
    return msg->message != WM_QUIT;
}

int PostThreadMessage(uint32_t thread_id, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
    MESSAGE_NODE *node = calloc(1, sizeof(MESSAGE_NODE));
    if (!node)
        return 0;
    node->msg.message = message;
    node->msg.wParam = wParam;
    node->msg.lParam = lParam;
    pthread_mutex_lock(&lock);
    QUEUE *q = queue_of(thread_id);
    if (!q) {
        pthread_mutex_unlock(&lock);
        free(node);
        return 0;
    }
    if (q->tail)
        q->tail->next = node;
    else
        q->head = node;
    q->tail = node;
    pthread_cond_broadcast(&q->arrived);
    pthread_mutex_unlock(&lock);
    return 1;
}

int TranslateMessage(const MSG *msg)
{
    (void)msg;
    return 0;
}

intptr_t DispatchMessage(const MSG *msg)
{
    (void)msg;
    return 0;
}
