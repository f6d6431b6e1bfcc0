#!/bin/bash
# Stand-in for the customer's mail servers (SMTP and POP3): configures and starts Debian's exim4
# (SMTP 127.0.0.1:25, local delivery, exim4.conf) and dovecot (POP3 127.0.0.1:110, plain auth, no SSL,
# dovecot.conf), with two mailboxes made as system users:
#   mailclient / clientpass   the client's mailbox  (mailclient@localhost)
#   mailserver / serverpass   the server's mailbox  (mailserver@localhost)
# Run as root; it may be run again (users and passwords are reset, configs rewritten, running daemons
# reload them). The daemons keep no descriptor of the caller's. Needs: apt-get install exim4-daemon-light dovecot-pop3d
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
USERS="mailclient:clientpass mailserver:serverpass"

for pair in $USERS; do
    user="${pair%%:*}"
    id "$user" >/dev/null 2>&1 || useradd -m -s /usr/sbin/nologin "$user"
    echo "$pair" | chpasswd
done

# exim: its own config (first in exim's search path) and the SMTP AUTH password file from /etc/shadow
install -m 644 -o root -g root "$HERE/exim4.conf" /etc/exim4/exim4.conf
for pair in $USERS; do
    user="${pair%%:*}"
    echo "$user:$(getent shadow "$user" | cut -d: -f2)"
done > /etc/exim4/smtp-passwd
chown root:Debian-exim /etc/exim4/smtp-passwd
chmod 640 /etc/exim4/smtp-passwd
mkdir -p /run/exim4 && chown Debian-exim:Debian-exim /run/exim4
if [ -f /run/exim4/exim.pid ] && kill -0 "$(cat /run/exim4/exim.pid)" 2>/dev/null; then
    kill -HUP "$(cat /run/exim4/exim.pid)"
else
    exim4 -bd -q30m </dev/null >/dev/null 2>&1
fi

# dovecot
install -m 644 -o root -g root "$HERE/dovecot.conf" /etc/dovecot/pop3-standin.conf
if [ -f /run/dovecot/master.pid ] && kill -0 "$(cat /run/dovecot/master.pid)" 2>/dev/null; then
    dovecot -c /etc/dovecot/pop3-standin.conf reload
else
    dovecot -c /etc/dovecot/pop3-standin.conf </dev/null >/dev/null 2>&1
fi

for port in 25 110; do
    for i in $(seq 50); do
        (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
        sleep 0.1
    done
done
echo "mail: SMTP 127.0.0.1:25 and POP3 127.0.0.1:110 ready (mailclient/clientpass, mailserver/serverpass)"
