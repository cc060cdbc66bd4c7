/*
 * Stand-in for AmsHartDriverInterface.dll, the native driver of a HART modem (entry points
 * hart_open, hart_configure, hart_subscribe, hart_register, hart_write, hart_read, hart_close as
 * SOLRELIO.HART.NativeMethods imports them). Instead of a modem and a loop it holds one HART
 * field device per opened port: a frame written with hart_write is checked and answered the way
 * a field device answers, and hart_read hands the reply back (from the delimiter on, as the
 * driver delivers it). The device knows commands 0 (unique identifier), 13 (read tag,
 * descriptor, date), 18 (write them) and 170 (a Modbus RTU request carried in the data, answered
 * by the device's own register table); other commands get response code 64, a frame with a bad
 * check byte gets the communication error 0x88. The device starts with the tag TAG and the
 * actuator size DESCRIPTOR in the descriptor of command 13, as an actuator leaves the factory.
 *
 * Built as libAmsHartDriverInterface.so, which Mono finds for the DllImport name
 * "AmsHartDriverInterface.dll":
 *   gcc -shared -fPIC -o <output dir>/libAmsHartDriverInterface.so AmsHartDriverInterface.c
 */
#include <stdint.h>
#include <string.h>

#define MAX_PACKET_SIZE 284
#define MAX_PORTS 8
#define REGISTER_COUNT 4096

#define HMSG_SUCCESS 0
#define HMSG_NO_RESPONSE (-1)
#define HMSG_FAILURE (-3)

/* Response codes (first status byte) */
#define RC_OK 0
#define RC_TOO_FEW_DATA_BYTES 5
#define RC_DEVICE_SPECIFIC 6
#define RC_NOT_IMPLEMENTED 64
#define RC_COMM_LONGITUDINAL_PARITY 0x88

/* Identity of the simulated field device */
#define MANUFACTURER_ID 55
#define DEVICE_TYPE 126
#define DEVICE_ID 0x123456UL
#define POLLING_ADDRESS 0
#define TAG ""
#define DESCRIPTOR "XTE3000"

typedef struct {
    uint16_t master_type;
    uint16_t baud_rate;
    uint16_t num_retries;
    uint16_t num_preambles;
} CONFIG_DATA;

typedef struct {
    uint8_t packet[MAX_PACKET_SIZE];
    int16_t size;
    int16_t type;
    int16_t id;
    int16_t status;
} HART_MESSAGE;

typedef struct {
    uint32_t hWnd, uMsg, wParam, lParam;
} REGISTRY;

typedef struct {
    int open;
    CONFIG_DATA config;
    uint8_t subscription;
    /* the field device */
    uint8_t tag_descriptor_date[21];
    uint16_t registers[REGISTER_COUNT];
    /* the reply waiting for hart_read */
    uint8_t reply[MAX_PACKET_SIZE];
    int reply_size;
    int16_t reply_id;
} PORT;

static PORT ports[MAX_PORTS];

/* Packs text into HART packed ASCII (4 characters of 6 bits in 3 bytes), padded with spaces. */
static void pack_ascii(const char *text, uint8_t *out, int length)
{
    int n = (int)strlen(text);
    for (int i = 0, k = 0; i < length; i += 3) {
        uint32_t bits = 0;
        for (int j = 0; j < 4; j++, k++)
            bits = bits << 6 | ((k < n ? (uint8_t)text[k] : ' ') & 0x3F);
        out[i] = (uint8_t)(bits >> 16);
        out[i + 1] = (uint8_t)(bits >> 8);
        out[i + 2] = (uint8_t)bits;
    }
}

static PORT *port_of(short handle)
{
    if (handle < 1 || handle > MAX_PORTS || !ports[handle - 1].open)
        return 0;
    return &ports[handle - 1];
}

int hart_open(const char *port_name, short *port_handle)
{
    (void)port_name;
    for (int i = 0; i < MAX_PORTS; i++) {
        if (!ports[i].open) {
            memset(&ports[i], 0, sizeof(PORT));
            ports[i].open = 1;
            pack_ascii(TAG, ports[i].tag_descriptor_date, 6);
            pack_ascii(DESCRIPTOR, ports[i].tag_descriptor_date + 6, 12);
            *port_handle = (short)(i + 1);
            return HMSG_SUCCESS;
        }
    }
    return HMSG_FAILURE;
}

int hart_configure(short port_handle, CONFIG_DATA *config_data)
{
    PORT *port = port_of(port_handle);
    if (!port)
        return HMSG_FAILURE;
    port->config = *config_data;
    return HMSG_SUCCESS;
}

int hart_subscribe(short port_handle, uint8_t subscription_mask)
{
    PORT *port = port_of(port_handle);
    if (!port)
        return HMSG_FAILURE;
    port->subscription = subscription_mask;
    return HMSG_SUCCESS;
}

int hart_register(short port_handle, REGISTRY *registry)
{
    (void)registry;
    return port_of(port_handle) ? HMSG_SUCCESS : HMSG_FAILURE;
}

int hart_close(short port_handle)
{
    PORT *port = port_of(port_handle);
    if (!port)
        return HMSG_FAILURE;
    port->open = 0;
    return HMSG_SUCCESS;
}

/* CRC-16 of Modbus RTU (polynomial 0xA001 reflected, start 0xFFFF); sent low byte first. */
static uint16_t modbus_crc(const uint8_t *data, int length)
{
    uint16_t crc = 0xFFFF;
    for (int i = 0; i < length; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc & 1) ? (uint16_t)((crc >> 1) ^ 0xA001) : (uint16_t)(crc >> 1);
    }
    return crc;
}

static int modbus_exception(const uint8_t *request, uint8_t code, uint8_t *reply)
{
    reply[0] = request[0];
    reply[1] = (uint8_t)(request[1] | 0x80);
    reply[2] = code;
    return 3;
}

/* Answers one Modbus RTU request (CRC included); returns the reply length (CRC included), or -1
 * when the request's CRC is wrong. */
static int modbus_answer(PORT *port, const uint8_t *request, int length, uint8_t *reply)
{
    if (length < 4)
        return -1;
    uint16_t crc = modbus_crc(request, length - 2);
    if (request[length - 2] != (crc & 0xFF) || request[length - 1] != (crc >> 8))
        return -1;

    uint8_t function = request[1];
    int n = 0;
    unsigned address = length >= 4 ? (unsigned)(request[2] << 8 | request[3]) : 0;
    unsigned quantity = length >= 6 ? (unsigned)(request[4] << 8 | request[5]) : 0;
    switch (function) {
    case 3: /* read holding registers */
    case 4: /* read input registers (the same table) */
        if (length != 8)
            n = modbus_exception(request, 3, reply);
        else if (quantity < 1 || quantity > 125)
            n = modbus_exception(request, 3, reply);
        else if (address + quantity > REGISTER_COUNT)
            n = modbus_exception(request, 2, reply);
        else {
            reply[0] = request[0];
            reply[1] = function;
            reply[2] = (uint8_t)(quantity * 2);
            n = 3;
            for (unsigned i = 0; i < quantity; i++) {
                reply[n++] = (uint8_t)(port->registers[address + i] >> 8);
                reply[n++] = (uint8_t)(port->registers[address + i] & 0xFF);
            }
        }
        break;
    case 6: /* write single register */
        if (length != 8)
            n = modbus_exception(request, 3, reply);
        else if (address >= REGISTER_COUNT)
            n = modbus_exception(request, 2, reply);
        else {
            port->registers[address] = (uint16_t)quantity;
            memcpy(reply, request, 6);
            n = 6;
        }
        break;
    case 16: /* write multiple registers */
        if (length < 9 || request[6] != quantity * 2 || length != 9 + (int)quantity * 2)
            n = modbus_exception(request, 3, reply);
        else if (address + quantity > REGISTER_COUNT)
            n = modbus_exception(request, 2, reply);
        else {
            for (unsigned i = 0; i < quantity; i++)
                port->registers[address + i] = (uint16_t)(request[7 + 2 * i] << 8 | request[8 + 2 * i]);
            memcpy(reply, request, 6);
            n = 6;
        }
        break;
    default:
        n = modbus_exception(request, 1, reply);
        break;
    }
    crc = modbus_crc(reply, n);
    reply[n++] = (uint8_t)(crc & 0xFF);
    reply[n++] = (uint8_t)(crc >> 8);
    return n;
}

/* Runs one command; writes the command data of the reply after the two status bytes and
 * returns its length, setting the response code. */
static int device_command(PORT *port, uint8_t command, const uint8_t *data, int count, uint8_t *out, uint8_t *response_code)
{
    int n = 0;
    *response_code = RC_OK;
    switch (command) {
    case 0:
        out[n++] = 254;
        out[n++] = MANUFACTURER_ID;
        out[n++] = DEVICE_TYPE;
        out[n++] = 5;  /* preambles the device wants */
        out[n++] = 5;  /* HART revision */
        out[n++] = 1;  /* device revision */
        out[n++] = 1;  /* software revision */
        out[n++] = 0x08; /* hardware revision 1, FSK */
        out[n++] = 0;  /* flags */
        out[n++] = (uint8_t)(DEVICE_ID >> 16);
        out[n++] = (uint8_t)(DEVICE_ID >> 8);
        out[n++] = (uint8_t)DEVICE_ID;
        break;
    case 13:
        memcpy(out, port->tag_descriptor_date, 21);
        n = 21;
        break;
    case 18:
        if (count < 21) {
            *response_code = RC_TOO_FEW_DATA_BYTES;
            break;
        }
        memcpy(port->tag_descriptor_date, data, 21);
        memcpy(out, data, 21);
        n = 21;
        break;
    case 170:
        n = modbus_answer(port, data, count, out);
        if (n < 0) {
            *response_code = RC_DEVICE_SPECIFIC;
            n = 0;
        }
        break;
    default:
        *response_code = RC_NOT_IMPLEMENTED;
        break;
    }
    return n;
}

int hart_write(short port_handle, HART_MESSAGE *message)
{
    PORT *port = port_of(port_handle);
    if (!port)
        return HMSG_FAILURE;
    port->reply_size = 0;

    const uint8_t *frame = message->packet;
    int size = message->size > MAX_PACKET_SIZE ? MAX_PACKET_SIZE : message->size;
    int i = 0;
    while (i < size && frame[i] == 0xFF)
        i++;
    int start = i;
    if (i >= size || (frame[i] & 0x07) != 0x02) /* only master-to-slave frames are answered */
        return HMSG_SUCCESS;
    uint8_t delimiter = frame[i++];
    int address_length = (delimiter & 0x80) ? 5 : 1;
    if (i + address_length + 2 > size)
        return HMSG_SUCCESS;
    const uint8_t *address = &frame[i];
    i += address_length;
    uint8_t command = frame[i++];
    uint8_t count = frame[i++];
    if (i + count + 1 > size)
        return HMSG_SUCCESS;
    const uint8_t *data = &frame[i];
    uint8_t check = 0;
    for (int j = start; j < i + count; j++)
        check ^= frame[j];
    int checksum_ok = check == frame[i + count];

    /* Is the frame for this device? */
    if (address_length == 1) {
        if ((address[0] & 0x3F) != POLLING_ADDRESS)
            return HMSG_SUCCESS;
    } else if ((address[0] & 0x3F) != (MANUFACTURER_ID & 0x3F) || address[1] != DEVICE_TYPE
               || address[2] != (uint8_t)(DEVICE_ID >> 16) || address[3] != (uint8_t)(DEVICE_ID >> 8)
               || address[4] != (uint8_t)DEVICE_ID) {
        return HMSG_SUCCESS;
    }

    uint8_t *reply = port->reply;
    int n = 0;
    reply[n++] = (uint8_t)((delimiter & 0x80) | 0x06);
    reply[n++] = (uint8_t)(address[0] & 0xBF); /* master bit echoed, burst bit clear */
    for (int j = 1; j < address_length; j++)
        reply[n++] = address[j];
    reply[n++] = command;
    int count_at = n++;
    uint8_t response_code;
    int data_length = 0;
    if (checksum_ok)
        data_length = device_command(port, command, data, count, &reply[count_at + 3], &response_code);
    else
        response_code = RC_COMM_LONGITUDINAL_PARITY;
    reply[n++] = response_code;
    reply[n++] = 0; /* field device status */
    n += data_length;
    reply[count_at] = (uint8_t)(2 + data_length);
    check = 0;
    for (int j = 0; j < n; j++)
        check ^= reply[j];
    reply[n++] = check;

    port->reply_size = n;
    port->reply_id = message->id;
    return HMSG_SUCCESS;
}

int hart_read(short port_handle, HART_MESSAGE *message)
{
    PORT *port = port_of(port_handle);
    if (!port)
        return HMSG_FAILURE;
    if (port->reply_size == 0) {
        message->size = 0;
        return HMSG_NO_RESPONSE;
    }
    memcpy(message->packet, port->reply, (size_t)port->reply_size);
    message->size = (int16_t)port->reply_size;
    message->type = 0x01; /* response to us */
    message->id = port->reply_id;
    message->status = 0;
    port->reply_size = 0;
    return HMSG_SUCCESS;
}
