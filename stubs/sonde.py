#!/usr/bin/env python3
"""Stand-in for the water-quality sonde, on this machine's pseudo-terminals.

Its serial link is linked as COM3 and its Bluetooth link as COM5 in the working folder, and both are listed
under HARDWARE\\DEVICEMAP\\SERIALCOMM in Mono's registry (MONO_REGISTRY_PATH). It answers each command line
with "<command>: <answer>" (an empty line with "#"), scrolls readings computed from the clock
("DATA,date,time" and then "name,value,units" for each parameter), holds a few log files of such readings
in its memory (the folder SondeMemory), and prints each command it receives as "< command".
"""
import math, os, select, sys, time, tty

PARAMETERS = [('Temp', 'C', 18.0, 3.0), ('pH', 'units', 7.2, 0.4), ('SpCond', 'uS/cm', 450.0, 60.0),
              ('DO', 'mg/L', 8.4, 1.1), ('Depth', 'm', 1.5, 0.3)]
MEMORY = 'SondeMemory'
links, setup, silent_until = [], {}, 0.0


def reading(t):
    values = ''.join(',%s,%.2f,%s' % (name, mid + swing * math.sin(t / 20.0 + i), units)
                     for i, (name, units, mid, swing) in enumerate(PARAMETERS))
    return 'DATA,' + time.strftime('%m/%d/%Y,%H:%M:%S', time.localtime(t)) + values


class Link:
    def __init__(self, name):
        self.master, self.slave = os.openpty()
        tty.setraw(self.slave)
        if os.path.lexists(name):
            os.unlink(name)
        os.symlink(os.ttyname(self.slave), name)
        self.received, self.scroll, self.next = b'', 0, 0.0

    def send(self, text):
        os.write(self.master, (text + '\r\n').encode('cp1252'))


def answer(link, command):
    global silent_until
    words = command.split()
    if not words:
        return link.send('#')
    word = words[0]
    if word == 'ver':
        reply = 'sonde stand-in 2.2'
    elif word == 'logstatus':
        reply = 'ON 135 MIN LOG003.CSV'
    elif word == 'scroll':
        link.scroll, link.next = (int(words[3]), 0) if words[1:2] == ['-on'] else (0, 0)
        reply = 'OK'
    elif word == 'BP':
        reply = 'barometric pressure %s mmHg' % words[1]
    elif word == 'wconfig':
        reply = 'configuration saved'
    elif word == 'wipe':
        reply = 'wiper running'
    elif word == 'dir':
        reply = ' '.join(sorted(os.listdir(MEMORY)))
    elif word == 'type' and words[1:] and os.path.isfile(os.path.join(MEMORY, words[1])):
        data = open(os.path.join(MEMORY, words[1]), 'rb').read()
        link.send('%s: %d' % (command, len(data)))
        return os.write(link.master, data)
    elif word == 'sn':
        setup[words[1]] = ' '.join(words[2:])
        reply = 'stored'
    elif word == 'restart':
        link.send(command + ': restarting')
        for each in links:
            each.scroll = 0
        silent_until = time.time() + 6
        return
    else:
        reply = 'unknown command'
    link.send(command + ': ' + reply)


def main():
    os.makedirs(MEMORY, exist_ok=True)
    now = time.time()
    for number in (1, 2, 3):
        lines = [reading(now - 3600 * number + 60 * i) for i in range(4 + number)]
        with open(os.path.join(MEMORY, 'LOG%03d.CSV' % number), 'wb') as f:
            f.write(('\r\n'.join(lines) + '\r\n').encode('cp1252'))
    links.extend([Link('COM3'), Link('COM5')])
    key = os.path.join(os.environ['MONO_REGISTRY_PATH'], 'LocalMachine', 'hardware', 'devicemap', 'serialcomm')
    os.makedirs(key, exist_ok=True)
    with open(os.path.join(key, 'values.xml'), 'w') as f:
        f.write('<values><value name="\\Device\\Serial0" type="string">COM3</value>'
                '<value name="\\Device\\BthModem0" type="string">COM5</value></values>')
    print('ready', flush=True)
    while True:
        ready, _, _ = select.select([link.master for link in links], [], [], 0.05)
        for link in links:
            if link.master in ready:
                link.received += os.read(link.master, 4096)
            while b'\n' in link.received:
                line, link.received = link.received.split(b'\n', 1)
                command = line.decode('cp1252').strip('\r')
                print('< ' + command, flush=True)
                if time.time() >= silent_until:
                    answer(link, command)
            if link.scroll and time.time() >= link.next and time.time() >= silent_until:
                link.send(reading(time.time()))
                link.next = time.time() + link.scroll


if __name__ == '__main__':
    main()
