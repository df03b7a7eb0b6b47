"""Stand-in for the vibrating-plate controller: a plain Modbus slave with memory only.

Holding and input registers share one block of 2080 words, coils and discrete inputs one block of
2080 bits, all starting at 0 and addressed as on the wire; a reply holds what was last written.
It answers any unit id, over Modbus TCP on 127.0.0.1 and over Modbus RTU (115200 8N1) on a
serial device, the end of a socat pty pair that start.sh hands it.

Run with Debian's python3-pymodbus: /usr/bin/python3 plate.py TCP_PORT SERIAL_DEVICE
"""
import asyncio
import logging
import sys

from pymodbus.datastore import (ModbusSequentialDataBlock, ModbusServerContext,
                                ModbusSlaveContext)
from pymodbus.server import StartAsyncSerialServer, StartAsyncTcpServer
from pymodbus.transaction import ModbusRtuFramer, ModbusSocketFramer

SIZE = 2080


async def main(tcp_port, serial_device):
    bits = ModbusSequentialDataBlock(0, [False] * SIZE)
    words = ModbusSequentialDataBlock(0, [0] * SIZE)
    slave = ModbusSlaveContext(co=bits, di=bits, hr=words, ir=words, zero_mode=True)
    context = ModbusServerContext(slaves=slave, single=True)
    tcp = await StartAsyncTcpServer(context=context, address=("127.0.0.1", tcp_port),
                                    framer=ModbusSocketFramer, defer_start=True)
    rtu = await StartAsyncSerialServer(context=context, framer=ModbusRtuFramer,
                                       port=serial_device, baudrate=115200, bytesize=8,
                                       parity="N", stopbits=1, defer_start=True)
    await rtu.start()
    await asyncio.gather(tcp.serve_forever(), rtu.serve_forever())


if __name__ == "__main__":
    # A caller hanging up, or asking past the memory, is no fault of the stand-in's.
    logging.getLogger("pymodbus").setLevel(logging.CRITICAL)
    asyncio.run(main(int(sys.argv[1]), sys.argv[2]))
