#!/usr/bin/python3
"""Stand-in for the EYZ291 bus coupler (and the modem in front of it): not the device, a small
replacement that speaks its serial framing so that FCom.CFComComOpen can be run without one.

Requests start with 55 55 55 55 and a command byte (F0 00 telegram, F0 07 log bits, F0 08 bus
address, F4 page read, F5 log page read, F7 read the next stored telegram page). Every answer is a
frame of 5-byte groups: group 0 is 55 and the request's command byte, group g (g >= 1) starts with
the counter byte g and carries four data bytes, and a closing byte 0xC0|k ends the frame at 5k.
Group 1 carries the counters (telegrams in, low and high; next job number; status), group 2 the page
number in its last two bytes; a telegram page follows from group 3 in the scratch layout of
FCom.CFComComKomu: scratch bytes 0-11, 64-75, then the data words (see FCom.CFComSerialTelDaten).

Each telegram is kept as a log page (from page 64 on) and answered at once: its answer page
(kind 0x20, scratch byte 9 = job number) is kept after it, with the values read from the
coupler's memory, where write telegrams store theirs. AT commands before CONNECT get modem answers.

Run: eyz291.py LINKPATH   makes a pseudo-terminal, links LINKPATH to it and serves it.
"""
import os
import sys
import time

ANSWER_KIND = 0x20
FIRST_LOG_PAGE = 64
LAST_PAGE = 2047


def frame(command, counters, page, words):
    """Answer frame: head groups 0-2, then one group per 4-byte word (sent low byte first)."""
    out = bytearray([0x55, command, 0, 0, 0])
    out += bytes([1]) + bytes(counters)
    out += bytes([2, 0, 0, page & 0xFF, page >> 8])
    group = 3
    for w in words:
        out += bytes([group & 0x3F, w[3], w[2], w[1], w[0]])
        group += 1
    out.append(0xC0 | (group & 0x3F))
    return bytes(out)


def decode_telegram(raw):
    """Scratch bytes of a telegram frame (groups from offset 9, each reversed)."""
    scratch = bytearray(1024)
    n = 0
    pos = 9
    while pos + 5 <= len(raw):
        g = raw[pos:pos + 5]
        scratch[4 * n:4 * n + 4] = bytes([g[3], g[2], g[1], g[0]])
        n += 1
        pos += 5
        if g[4] & 0x80:
            break
    return scratch


def telegram_words(scratch, data_words):
    """A stored telegram as the words of its page: scratch 0-11, 64-75, then data words."""
    head = scratch[0:12] + scratch[64:76]
    words = [head[i:i + 4] for i in range(0, len(head), 4)]
    for v in data_words:
        words.append((v & 0xFFFFFFFF).to_bytes(4, 'big'))
    return words


class Coupler:
    def __init__(self):
        self.memory = {}          # (station, MFA, DW) -> value
        self.pages = {}           # page number -> list of 4-byte words
        self.param = [bytes(4), bytes(4)]   # page 0: bus address, log bits
        self.next_page = FIRST_LOG_PAGE
        self.tel_in = 0
        self.next_job = 2
        self.buffer = bytearray()
        self.connected = False    # behind a modem: after CONNECT

    def counters(self):
        return [self.tel_in & 0xFF, (self.tel_in >> 8) & 0xFF, self.next_job, 0]

    def answer(self, command, page=0, words=()):
        return frame(command, self.counters(), page, list(words))

    def keep(self, words):
        page = self.next_page
        self.pages[page] = words
        self.next_page = FIRST_LOG_PAGE if page >= LAST_PAGE else page + 1
        return page

    def telegram(self, raw):
        s = decode_telegram(raw)
        job = raw[6]
        kind, count = s[68], s[69]
        station, mfa, dw = (s[72] << 8) | s[73], s[74], s[75]
        word = lambda i: int.from_bytes(s[i:i + 4], 'big')
        values = []
        if kind in (0x00, 0x01):                       # LQ write along DW / along MFA
            for i in range(s[11] - 3):
                key = (station, mfa, dw + i) if kind == 0x00 else (station, mfa + i, dw)
                self.memory[key] = word(76 + 4 * i)
        elif kind == 0x02:                             # random write: AS|0x8000, MFA, DW, value
            for i in range((s[11] - 3) // 2):
                e = 72 + 8 * i
                self.memory[(((s[e] & 0x7F) << 8) | s[e + 1], s[e + 2], s[e + 3])] = word(e + 4)
        elif kind in (0x40, 0x41):                     # LQ read along DW / along MFA
            for i in range(count):
                key = (station, mfa, dw + i) if kind == 0x40 else (station, mfa + i, dw)
                values.append(self.memory.get(key, 0))
        elif kind == 0x43:                             # random read: (MFA, DW|0x80) pairs
            i = 74
            while s[i + 1] & 0x80:
                values.append(self.memory.get((station, s[i], s[i + 1] & 0x7F), 0))
                i += 2
        self.tel_in += 1
        self.next_job = raw[-2]                  # the trailer's next job number
        self.keep(telegram_words(s, []))
        a = bytearray(1024)
        a[3], a[9], a[11], a[68], a[69] = 0xFF, job, len(values) + 3, ANSWER_KIND, len(values) & 0xFF
        a[72:76] = s[72:76]
        self.keep(telegram_words(a, values))

    def request(self, raw):
        """Answer to one complete request frame."""
        command = raw[4]
        if command == 0xF0:
            sub = raw[5]
            if sub == 0x08:
                self.param[0] = bytes(raw[9:13])
            elif sub == 0x07:
                self.param[1] = bytes(raw[9:13])
            else:
                self.telegram(raw)
            return self.answer(command)
        page = raw[6] | (raw[7] << 8)
        if command == 0xF4:                           # page read: raw[9] words, 0 = head only
            words = self.param if page == 0 else self.pages.get(page, [])
            return self.answer(command, page, words[:raw[9]])
        if command == 0xF5:                           # log page read
            return self.answer(command, page, self.pages.get(page, []))
        if command == 0xF7:                           # next stored telegram page from page on
            found = [p for p in sorted(self.pages) if p >= page]
            if not found:
                return self.answer(command, page)
            return self.answer(command, found[0], self.pages[found[0]])
        return self.answer(command)

    def frame_length(self):
        """Length of the request at the buffer's start, or 0 while it is incomplete."""
        b = self.buffer
        if len(b) < 5:
            return 0
        command = b[4]
        if command == 0xF0 and len(b) >= 6 and b[5] in (0x07, 0x08):
            n = 14
        elif command == 0xF0:
            pos = 9
            while pos + 5 <= len(b):
                if b[pos + 4] & 0x80:
                    n = pos + 7
                    break
                pos += 5
            else:
                return 0
        elif command == 0xF4:
            n = 11
        else:
            n = 9
        return n if len(b) >= n else 0

    def feed(self, data):
        """Takes bytes from the line; returns the answers to the requests they complete."""
        self.buffer += data
        out = []
        while self.buffer:
            if self.buffer.startswith(b'AT') or self.buffer[:1] in (b'\r', b'\n'):
                end = self.buffer.find(b'\r')
                if end < 0:
                    break
                line = bytes(self.buffer[:end]).decode('ascii', 'replace').strip().upper()
                del self.buffer[:end + 1]
                if line.startswith('ATD'):
                    self.connected = True
                    out.append(b'\r\nCONNECT 9600\r\n')
                elif line:
                    if line.startswith('ATH'):
                        self.connected = False
                    out.append(b'\r\nOK\r\n')
                continue
            start = self.buffer.find(b'\x55\x55\x55\x55')
            if start < 0:
                del self.buffer[:-3]
                break
            del self.buffer[:start]
            n = self.frame_length()
            if not n:
                break
            raw = bytes(self.buffer[:n])
            del self.buffer[:n]
            out.append(self.request(raw))
        return out


def serve_pty(link):
    import pty
    import tty
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    coupler = Coupler()
    print('EYZ291 stand-in on', link, '->', os.ttyname(slave), flush=True)
    while True:
        data = os.read(master, 4096)
        for answer in coupler.feed(data):
            time.sleep(0.01)
            os.write(master, answer)


if __name__ == '__main__':
    serve_pty(sys.argv[1] if len(sys.argv) > 1 else '/tmp/eyz291')
