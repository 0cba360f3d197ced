"""aiosmtpd handler for the example site: stores every mail it receives as one file in a folder.

Used by example/start.sh:  python3 -m aiosmtpd -n -l 127.0.0.1:PORT -c mailsink.MailSink FOLDER
Each file, FOLDER/<time>-<n>.eml, holds X-MailFrom / X-RcptTo lines (the envelope), then the message as sent.
A file appears whole (written aside, then renamed), so a reader never sees half a mail.
"""
import itertools
import os
import time

_counter = itertools.count(1)


class MailSink:
    def __init__(self, folder='mail'):
        self.folder = os.path.abspath(folder)
        os.makedirs(self.folder, exist_ok=True)

    @classmethod
    def from_cli(cls, parser, *args):
        if len(args) != 1:
            parser.error('mailsink.MailSink takes one argument: the folder for the mails')
        return cls(args[0])

    async def handle_DATA(self, server, session, envelope):
        name = '%d-%04d.eml' % (time.time() * 1000, next(_counter))
        head = 'X-MailFrom: %s\r\nX-RcptTo: %s\r\n' % (envelope.mail_from, ', '.join(envelope.rcpt_tos))
        data = envelope.original_content or envelope.content
        if isinstance(data, str):
            data = data.encode('utf-8')
        tmp = os.path.join(self.folder, '.' + name + '.tmp')
        with open(tmp, 'wb') as f:
            f.write(head.encode('utf-8') + data)
        os.rename(tmp, os.path.join(self.folder, name))
        return '250 Message accepted for delivery'
