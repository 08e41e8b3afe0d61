@echo off
rem Starts Quick Translate without the exe: Windows PowerShell runs the script beside this file
rem on an STA thread, in a hidden window.
start "" powershell.exe -STA -NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File "%~dp0Quick Translate.ps1"
