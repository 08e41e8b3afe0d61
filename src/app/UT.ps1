# Quick Translate: sits in the tray; Alt+Q translates the selected text in any program into the
# Windows display language and shows it in a small pop-up near the pointer. Esc closes the pop-up.
# Windows PowerShell 5.1 with Windows Forms, on an STA thread. Keep this file ASCII.

# The free translation service (no key, no account). {0} is the target language, {1} the text.
$TranslateUrl = 'https://translate.googleapis.com/translate_a/single?client=gtx&sl=auto&dt=t&tl={0}&q={1}'

Add-Type -AssemblyName System.Windows.Forms
Add-Type -AssemblyName System.Drawing
Add-Type -ReferencedAssemblies System.Windows.Forms -TypeDefinition @'
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// A hidden window that owns the global hotkey Alt+Q and raises Pressed when it is hit.
public class QuickTranslateHotkey : NativeWindow
{
    [DllImport("user32.dll")] static extern bool RegisterHotKey(IntPtr h, int id, uint mods, uint vk);
    [DllImport("user32.dll")] public static extern short GetAsyncKeyState(int vk);
    public event EventHandler Pressed;

    public QuickTranslateHotkey() { CreateHandle(new CreateParams()); }

    // MOD_ALT | MOD_NOREPEAT, and the Q key.
    public bool Register() { return RegisterHotKey(Handle, 1, 0x4001, 0x51); }

    protected override void WndProc(ref Message m)
    {
        if (m.Msg == 0x0312 && Pressed != null) Pressed(this, EventArgs.Empty);    // WM_HOTKEY
        base.WndProc(ref m);
    }
}
'@

[Net.ServicePointManager]::SecurityProtocol = [Net.SecurityProtocolType]::Tls12
$script:popup = $null

function Get-Selection {
    # The hotkey's Alt is usually still down; Ctrl+C with it held would be Ctrl+Alt+C.
    for ($i = 0; $i -lt 50 -and ([QuickTranslateHotkey]::GetAsyncKeyState(0x12) -band 0x8000); $i++) { Start-Sleep -Milliseconds 20 }
    [Windows.Forms.Clipboard]::Clear()
    [Windows.Forms.SendKeys]::SendWait('^c')
    Start-Sleep -Milliseconds 200
    return [Windows.Forms.Clipboard]::GetText()
}

function Get-Translation([string]$text) {
    $lang = [Globalization.CultureInfo]::CurrentUICulture.TwoLetterISOLanguageName
    $web = New-Object Net.WebClient
    $web.Encoding = [Text.Encoding]::UTF8
    $json = $web.DownloadString(($TranslateUrl -f $lang, [Uri]::EscapeDataString($text)))
    # The answer's first element lists the translated sentences, each with its translation first.
    $answer = ConvertFrom-Json $json
    return (($answer[0] | ForEach-Object { $_[0] }) -join '')
}

function Show-Popup([string]$text) {
    if ($script:popup) { $script:popup.Close() }
    $form = New-Object Windows.Forms.Form
    $form.FormBorderStyle = 'None'
    $form.StartPosition = 'Manual'
    $form.TopMost = $true
    $form.ShowInTaskbar = $false
    $form.KeyPreview = $true
    $form.AutoSize = $true
    $form.AutoSizeMode = 'GrowAndShrink'
    $form.BackColor = [Drawing.Color]::White
    $form.Padding = New-Object Windows.Forms.Padding 12
    $label = New-Object Windows.Forms.Label
    $label.AutoSize = $true
    $label.MaximumSize = New-Object Drawing.Size 420, 0
    $label.Font = New-Object Drawing.Font 'Segoe UI', 11
    $label.Text = $text
    $form.Controls.Add($label)
    $form.Location = [Windows.Forms.Cursor]::Position + (New-Object Drawing.Size 12, 16)
    $form.add_KeyDown({ if ($_.KeyCode -eq 'Escape') { $this.Close() } })
    $script:popup = $form
    $form.Show()
    $form.Activate()
}

function Invoke-Translate {
    $text = Get-Selection
    if ([string]::IsNullOrWhiteSpace($text)) { Show-Popup 'Select some text first, then press Alt+Q.'; return }
    try { Show-Popup (Get-Translation $text) }
    catch { Show-Popup ('Could not translate: ' + $_.Exception.Message) }
}

$tray = New-Object Windows.Forms.NotifyIcon
$iconFile = Join-Path $PSScriptRoot 'Quick Translate.ico'
if (Test-Path -LiteralPath $iconFile) { $tray.Icon = New-Object Drawing.Icon $iconFile }
else { $tray.Icon = [Drawing.SystemIcons]::Application }
$tray.Text = 'Quick Translate'
$tray.ContextMenuStrip = New-Object Windows.Forms.ContextMenuStrip
[void]$tray.ContextMenuStrip.Items.Add('Exit', $null, { [Windows.Forms.Application]::ExitThread() })
$tray.Visible = $true

$hotkey = New-Object QuickTranslateHotkey
$hotkey.add_Pressed({ Invoke-Translate })
if (-not $hotkey.Register()) {
    $tray.ShowBalloonTip(5000, 'Quick Translate', 'Alt+Q is already taken by another program.', 'Warning')
}

[Windows.Forms.Application]::Run()
$tray.Visible = $false
$hotkey.DestroyHandle()
