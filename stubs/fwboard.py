#!/usr/bin/env python3
"""Stand-in for the firmware board and its IMU6 sensor, a device that can't be had here.

Usage: fwboard.py PATH
Opens a pseudo-terminal, links it at PATH and answers the firmware commands on it, one text line
each, from the state it keeps:
  VER                        OK <firmware version>
  RST                        OK   (the sensor's registers to their defaults, power on)
  PWR 1 | PWR 0              OK   (the board's power on or off)
  RD <bus> <reg> <count>     OK <bytes>   register read; bus I2C or SPI, reg and bytes in hex
  WR <bus> <reg> <bytes>     OK   register write
A register read or write while the power is off, and any bad command, answers ERR <reason>.
The data registers 0x20-0x2B (accelerometer X, Y, Z, then gyroscope X, Y, Z; 16-bit signed, high
byte first) give a fresh sample on every read, computed from the time and scaled by the full-scale
range written to ACCEL_CFG and GYRO_CFG; a sensor switched off in CTRL reads zeros.
"""
import math
import os
import pty
import signal
import sys
import time
import tty

VERSION = "IDL-FW 1.0.0 (stand-in)"
CTRL, ODR_CFG, ACCEL_CFG, GYRO_CFG, DATA, WHO_AM_I = 0x10, 0x11, 0x12, 0x13, 0x20, 0x75
ACCEL_FSR = (2, 4, 8, 16)          # g, indexed by ACCEL_CFG
GYRO_FSR = (250, 500, 1000, 2000)  # dps, indexed by GYRO_CFG


def raw(value, fsr):
    return max(-32768, min(32767, round(value / fsr * 32768))).to_bytes(2, "big", signed=True)


class Board:
    def __init__(self):
        self.regs = bytearray(256)
        self.regs[WHO_AM_I] = 0x6A
        self.power = True

    def sample(self):
        t = time.time()
        accel = (math.sin(t), math.cos(t), 1.0) if self.regs[CTRL] & 1 else (0, 0, 0)
        gyro = (200 * math.sin(t), 200 * math.cos(t), 100.0) if self.regs[CTRL] & 2 else (0, 0, 0)
        afsr = ACCEL_FSR[self.regs[ACCEL_CFG] & 3]
        gfsr = GYRO_FSR[self.regs[GYRO_CFG] & 3]
        return b"".join([raw(v, afsr) for v in accel] + [raw(v, gfsr) for v in gyro])

    def handle(self, words):
        cmd = words[0]
        if cmd == "VER":
            return VERSION
        if cmd == "RST":
            self.__init__()
            return ""
        if cmd == "PWR" and words[1:] in (["0"], ["1"]):
            self.power = words[1] == "1"
            return ""
        if cmd in ("RD", "WR") and len(words) >= 4:
            if words[1] not in ("I2C", "SPI"):
                raise ValueError("bus " + words[1] + " not supported")
            if not self.power:
                raise ValueError("board power is off")
            reg = int(words[2], 16)
            if cmd == "WR":
                data = bytes(int(b, 16) for b in words[3:])
                if reg + len(data) > len(self.regs):
                    raise ValueError("register out of range")
                self.regs[reg:reg + len(data)] = data
                return ""
            count = int(words[3])
            if count < 1 or reg + count > len(self.regs):
                raise ValueError("register out of range")
            regs = bytearray(self.regs)
            regs[DATA:DATA + 12] = self.sample()
            return " ".join("%02X" % b for b in regs[reg:reg + count])
        raise ValueError("unknown command " + " ".join(words))


def main():
    path = sys.argv[1]
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    board = Board()
    buf = b""
    try:
        while True:
            buf += os.read(master, 1024)
            while b"\n" in buf:
                line, buf = buf.split(b"\n", 1)
                words = line.decode("ascii", "replace").split()
                if not words:
                    continue
                try:
                    answer = ("OK " + board.handle(words)).strip()
                except ValueError as e:
                    answer = "ERR " + str(e)
                os.write(master, (answer + "\n").encode("ascii"))
    finally:
        os.remove(path)


if __name__ == "__main__":
    main()
