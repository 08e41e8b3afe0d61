@echo off
rem Removes Quick Translate: closes the running app, deletes its shortcuts and its Installed-apps
rem entry, then the install folder with this file in it.
taskkill /f /im "Quick Translate.exe" >nul 2>&1
powershell.exe -NoProfile -Command "Get-WmiObject Win32_Process | Where-Object { $_.Name -eq 'powershell.exe' -and $_.ProcessId -ne $PID -and $_.CommandLine -like '*Quick Translate.ps1*' } | ForEach-Object { [void]$_.Terminate() }"
powershell.exe -NoProfile -Command "foreach ($f in 'DesktopDirectory', 'Startup') { Remove-Item -LiteralPath (Join-Path ([Environment]::GetFolderPath($f)) 'Quick Translate.lnk') -ErrorAction SilentlyContinue }"
reg delete "HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\QuickTranslate" /f >nul 2>&1
timeout /t 1 /nobreak >nul
cd /d "%TEMP%"
rem (goto) ends this batch file's context, so the folder holding it can go.
(goto) 2>nul & rd /s /q "%~dp0"
