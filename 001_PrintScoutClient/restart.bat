#!/bin/sh
net stop ps-client
net start ps-client
