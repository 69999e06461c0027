' Restarts the client: waits for the running ClinetEV.exe to exit, then starts it again from this folder.
Set shell = CreateObject("WScript.Shell")
shell.CurrentDirectory = CreateObject("Scripting.FileSystemObject").GetParentFolderName(WScript.ScriptFullName)
WScript.Sleep 3000
shell.Run """" & shell.CurrentDirectory & "\ClinetEV.exe""", 1, False
