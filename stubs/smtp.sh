#!/usr/bin/env bash
# Sustituto del servidor SMTP: no es el servidor de correo real. Arranca aiosmtpd de Debian en
# 127.0.0.1:2525 con STARTTLS sobre un certificado autofirmado para localhost (de confianza en el
# sistema, porque el programa usa EnableSsl = true) y guarda cada correo recibido en el Maildir
# stubs/maildir (handler aiosmtpd.handlers.Mailbox). Acepta cualquier usuario y clave.
set -e
cd "$(dirname "$0")"
if [ ! -f smtp.crt ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -addext subjectAltName=DNS:localhost -keyout smtp.key -out smtp.crt 2>/dev/null
fi
if ! cmp -s smtp.crt /usr/local/share/ca-certificates/helpdesk-smtp.crt; then
    cp smtp.crt /usr/local/share/ca-certificates/helpdesk-smtp.crt
    update-ca-certificates >/dev/null 2>&1
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null; then
    nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 --tlscert smtp.crt --tlskey smtp.key \
        -c aiosmtpd.handlers.Mailbox "$PWD/maildir" >smtp.log 2>&1 &
    for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.2; done
fi
