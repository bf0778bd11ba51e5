/*
 * Applies an update package: decodes the parameters from the command line, waits for or stops the
 * program being updated, empties its working directory, copies every file from the patch folder
 * with MD5 checks, and restarts the program or its Windows service. Main picks the mode. In
 * front-end mode it coordinates through a named memory-mapped file, shows the FrontEndUpdate
 * window on the main thread and runs _DoUpdate on a worker thread; in the other modes _DoUpdate
 * runs directly. Messages go through Logs, and StopUpdate records the exit code and closes the
 * window so that Main can return that code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Threading;
using RepClient.Utilitaires;
using Microsoft.Win32;
using System.IO.Pipes;
using System.Runtime.Remoting;
using System.Xml;

namespace update
{
    static class Program
    {
        /// <summary>
        /// Non-null only in front-end mode while the window is open; Logs and the copy loop check
        /// it to send messages and progress to the window instead of the console and log file.
        /// </summary>
        public static FrontEndUpdate feUpdate = null;
        /// <summary>
        /// Exit code returned by Main, set through StopUpdate: 0 after a full update, -1 after any
        /// failure.
        /// </summary>
        public static int ReturnValue = 0;

        /// <summary>
        /// Set once by Main before _DoUpdate can run; the other methods only read it.
        /// </summary>
        public static RepClient.Utilitaires.UpdateParams Params;

        /// <summary>
        /// Gates _DoUpdate; in console and service mode it is set before the call, in front-end
        /// mode FrontEndUpdate sets it once the window is shown.
        /// </summary>
        public static readonly AutoResetEvent GeneralSignal = new AutoResetEvent(false);
        
        /// <summary>
        /// Held in a static field so the named mapping stays open for as long as the updater runs.
        /// </summary>
        public static System.IO.MemoryMappedFiles.MemoryMappedFile MemoryMappedFile = null;

        /// <summary>
        /// Copies one file, given relative to both roots, and returns true only if the copy still
        /// failed after five attempts, so false means success or a skipped file. For example,
        /// Filename sub\a.dll gives ShortName a.dll and SubDir sub (9 - 5 - 1 = 3 characters), so
        /// ToPath + sub is created before the copy.
        /// </summary>
        private static bool UpdateFile(string Filename, string FromPath, string ToPath)
        {
            string SubDir = "";
            string ShortName = System.IO.Path.GetFileName(Filename);
            if (Environment.OSVersion.Platform == PlatformID.Unix && ShortName.ToLower().StartsWith("mono."))
                return false; // Deja patché
            int iFile = ShortName.Length;
            if (Filename.Length > iFile)
                SubDir = Filename.Substring(0, Filename.Length - iFile - 1);

            if (SubDir != "")
            {
                SubDir = ToPath + SubDir;
                if (!Directory.Exists(SubDir))
                    Directory.CreateDirectory(SubDir);
            }
            bool Relance = true;
            int Essai = 0;
            // Each attempt hashes the source, overwrites the target and hashes the target again; a
            // mismatch is thrown like any other copy error, and a failed attempt waits one second
            // before the next try.
            while (Relance && Essai < 5)
            {
                Essai++;
                Relance = false;
                Logs(String.Format("Copie de «{0}» vers «{1}»... / Tentative n°{2}",
                        FromPath + Filename, ToPath + Filename, Essai), false);
                try
                {
                    string md5 = Md5Hash.FormatHash(Md5Hash.Hash(FromPath + Filename), false);
                    File.Copy(FromPath + Filename, ToPath + Filename, true);
                    if (Md5Hash.FormatHash(Md5Hash.Hash(ToPath + Filename), false) != md5)
                        throw new Exception("La copie a échouée, MD5 non correct !!");
                    Logs("OK!", true);
                }
                catch (Exception e)
                {
                    Logs("ERR : " + e.Message, true);
                    // Failures on targets whose path contains fonts are logged but not retried,
                    // and because Relance stays false they count as success.
                    if ((ToPath + Filename).ToLower().IndexOf("fonts") < 0)
                    {
                        Relance = true;
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            return Relance;
        }

        static string GetLogFileName()
        {
            return Params.WorkingDir + "update-polaris.txt";
        }

        static void Logs(string Txt)
        {
            Logs(Txt, true);
        }

        /// <summary>
        /// In front-end mode the text only replaces the window's step label and is not written to
        /// the log file; otherwise it goes to the console and is appended, with a timestamp, to the
        /// log file. With EndLine false the console line is left open so that a later call such as
        /// OK! finishes it, while the file still gets one line per call. Every error is swallowed,
        /// including a null Params before parsing succeeds, in which case the message reaches only
        /// the console.
        /// </summary>
        static void Logs(string Txt, bool EndLine)
        {
            if (feUpdate != null)
            {
                feUpdate.Step = Txt;
                return;
            }

            try
            {
                if (EndLine)
                    Console.WriteLine(Txt);
                else Console.Write(Txt);
                StreamWriter sr = new StreamWriter(GetLogFileName(), true);
                try
                {
                    sr.WriteLine(DateTime.Now.ToString() + " - " + Txt);
                }
                finally
                {
                    sr.Flush();
                    sr.Close();
                }
            }
            catch { }
        }

        [STAThread] 
        static int Main(string[] args)
        {
            try {
                // The first argument is either the word argfile, followed by the path written by
                // SaveIntoArgsFile, or the Base64 payload itself; a missing argument or a bad
                // payload ends the run with -1.
                if (args[0] == "argfile")
                    Params = RepClient.Utilitaires.UpdateParams.ReadFromArgsFile(args[1]);
                else Params = RepClient.Utilitaires.UpdateParams.GetFrom(args[0]);
            } catch (Exception e) {
                Logs("Erreur à l'ouverture des paramètres de mise à jour : " + e.Message);
                return -1;
            }
            
            if (Params.ExeMode == UpdateParams.ExecutingMethod.FrontEnd)
            {
                // If the named mapping already exists, byte 1 is checked, byte 0 is set to 1, and
                // byte 1 is checked again after three seconds; finding 2 at either check ends this
                // run with -1 before any window opens. When no mapping exists, a new 1024-byte one
                // is created instead.
                try
                {
                    // Ouvre l'objet MMF
                    MemoryMappedFile = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting("update_db_vega");
                    // Et le premier message n'est pas encore lue
                    byte FirstSendMessageStatus = 0;
                    using (System.IO.MemoryMappedFiles.MemoryMappedViewAccessor view_accessor = MemoryMappedFile.CreateViewAccessor())
                        view_accessor.Read<byte>(1, out FirstSendMessageStatus);
                    if (FirstSendMessageStatus == 2)
                        return -1;
                    
                    // Ajoute un message
                    using (System.IO.MemoryMappedFiles.MemoryMappedViewAccessor view_accessor = MemoryMappedFile.CreateViewAccessor())
                    {
                        byte ByteToWrite = 1;
                        view_accessor.Write(0, ref ByteToWrite);
                    }
                    System.Threading.Thread.Sleep(3000);
                    
                    // Et le premier message n'est pas encore lue
                    FirstSendMessageStatus = 0;
                    using (System.IO.MemoryMappedFiles.MemoryMappedViewAccessor view_accessor = MemoryMappedFile.CreateViewAccessor())
                        view_accessor.Read<byte>(1, out FirstSendMessageStatus);
                    if (FirstSendMessageStatus == 2)
                        return -1;
                }
                catch(FileNotFoundException)
                {
                    MemoryMappedFile = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateOrOpen("update_db_vega", 1024, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.ReadWrite);
                }
                // On initialise les 2 premiers messages
                using (System.IO.MemoryMappedFiles.MemoryMappedViewAccessor view_accessor = MemoryMappedFile.CreateViewAccessor())
                {
                    // Both bytes are reset to 0 whether the mapping was opened or created; both
                    // writes use the same zero element.
                    byte[] Zero = new byte[2];
                    view_accessor.Write(0, ref Zero[0]);
                    view_accessor.Write(1, ref Zero[0]);
                }

                feUpdate = new FrontEndUpdate();

                Thread patchThread = new Thread(new ThreadStart(_DoUpdate));
                patchThread.Start();

                // Application.Run blocks the main thread until the window closes, which StopUpdate
                // triggers from the worker, so ReturnValue is final when Main returns.
                Application.Run(feUpdate);
            }
            else
            {
                GeneralSignal.Set();
                _DoUpdate();
            }
            return ReturnValue;
        }

        /// <summary>
        /// Records the exit code and, in front-end mode, closes the window through BeginInvoke
        /// because it is called from the worker thread; clearing feUpdate on the UI thread also
        /// sends any later Logs calls back to the console and file.
        /// </summary>
        static void StopUpdate(int ReturnCode)
        {
            ReturnValue = ReturnCode;
            if (feUpdate != null)
            {
                feUpdate.BeginInvoke( (ThreadStart)delegate()
                {
                    feUpdate.Close();
                    feUpdate = null;
                } );
            }
        }
        static void _DoUpdate()
        {
            GeneralSignal.WaitOne();
            try
            {
                // Opening without append truncates the log, so each run starts a fresh file; if
                // the working directory cannot be written, the update stops at once with -1.
                StreamWriter sr = new StreamWriter(GetLogFileName());
                sr.Close();
            }
            catch (Exception e)
            {
                Logs("ERR : " + e.Message);
                StopUpdate(-1);
                return;
            }
            Logs("---");
            Logs("Mise à jour du " + DateTime.Now.ToString());
            // Copie du nouveau programme
            string PatchPath = ""; // le backslash GARANTI en fin !!
            try
            {
                // Only the first entry of Patches is used as the source folder; fewer than ten
                // files in it, counted recursively, stops the update with -1 before anything is
                // closed or deleted.
                PatchPath = Params.Patches[0];
                string[] SourceFiles;
                List<string> tmpListFiles = new List<string>();
                tmpListFiles.AddRange(Directory.GetFiles(PatchPath, "*.*", SearchOption.AllDirectories));
                // == Nouvelle verif
                if (tmpListFiles.Count < 10)
                {
                    Logs("il n'y a pas acces de fichier");
                    StopUpdate(-1);
                    return;
                }
                SourceFiles = tmpListFiles.ToArray();

                try
                {
                    // Writes a batch file in the working directory that reruns UPDATE.EXE from the
                    // patch folder with a fresh argument file; a failure here is only logged.
                    StreamWriter sr = new StreamWriter(Params.WorkingDir + "UPDATE.BAT", false);
                    sr.WriteLine("\"" + Params.Patches[0] + "\\UPDATE.EXE\" argfile \"" + Params.SaveIntoArgsFile() + "\"");
                    sr.Close();
                }
                catch (Exception e)
                {
                    Logs("WAR : erreur ecriture UPDATE.BAT " + e.ToString());
                }

                // On tue l'ancienne app
                // Arret de l'ancienne app
                {
                    Process prg = null;
                    try
                    {
                        Logs("Attente de la fermeture de l'application...");
                        // GetProcessById throws when no process has that id, which leaves prg null
                        // and skips all the waiting below.
                        prg = Process.GetProcessById(Params.ProcessId);
                    }
                    catch
                    {
                        Logs("WRN : Process non trouvé");
                    }
                    if (prg != null)
                    {
                        Logs("Fermeture du programme à mettre à jour...");
                        // Each mode waits differently: a service is stopped through its service
                        // controller, while a console program or front end first gets ten seconds
                        // to exit, is then asked to close its main window, and is finally killed.
                        // On Unix these two modes only sleep for twenty seconds.
                        if (Params.ExeMode == UpdateParams.ExecutingMethod.Service)
                        {
                            Logs(String.Format("Attente de la fermeture du service existant {0}...", Params.ServiceName));
                            ServiceController serviceControler = new ServiceController(Params.ServiceName);
                            try
                            {
                                serviceControler.Stop();
                            }
                            catch (Exception e)
                            {
                                Logs("WRN : " + e.Message);
                            }
                            // Stop is retried after every ten-second wait until the service
                            // reports Stopped; after ten minutes the exception ends the update
                            // with -1 through the outer catch.
                            DateTime start = DateTime.Now;
                            while (true)
                            {
                                TimeSpan tsw = DateTime.Now - start;
                                if (tsw.TotalMinutes > 10)
                                    throw new Exception("Impossible d'arrêter le service !");
                                try
                                {
                                    serviceControler.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                                }
                                catch (Exception e)
                                {
                                    Logs("WRN : " + e.Message);
                                }
                                serviceControler.Refresh();
                                if (serviceControler.Status == ServiceControllerStatus.Stopped)
                                {
                                    try
                                    {
                                        serviceControler.Close();
                                        break;
                                    }
                                    catch { break; }
                                }
                                try
                                {
                                    serviceControler.Stop();
                                }
                                catch (Exception e)
                                {
                                    Logs("WRN : " + e.Message);
                                }
                            }
                            Logs("Service arrêté...");
                            Logs("Attente libération ressources...");
                            // Once the service has stopped, its process gets five minutes to exit
                            // before Kill. An InvalidOperationException, raised when the process
                            // has already exited, is ignored, and any other Kill error becomes a
                            // TimeoutException that fails the update.
                            if (!prg.WaitForExit(5 * 60 * 1000))
                            {
                                try
                                {
                                    prg.Kill();
                                }
                                catch (InvalidOperationException) { }
                                catch
                                {
                                    throw new System.TimeoutException();
                                }
                            }
                        }
                        else if (Params.ExeMode == UpdateParams.ExecutingMethod.Console)
                        {
                            Logs("Attente libération ressources...");
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                                System.Threading.Thread.Sleep(20000);
                            else if (!prg.WaitForExit(10 * 1000))
                            {
                                try
                                {
                                    prg.CloseMainWindow();
                                }
                                catch { }
                                if (!prg.WaitForExit(5 * 60 * 1000))
                                {
                                    try
                                    {
                                        prg.Kill();
                                    }
                                    catch (InvalidOperationException) { }
                                    catch
                                    {
                                        throw new System.TimeoutException();
                                    }
                                }
                            }
                        }
                        else if (Params.ExeMode == UpdateParams.ExecutingMethod.FrontEnd)
                        {
                            Logs("Attente libération ressources...");
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                                System.Threading.Thread.Sleep(20000);
                            else if (!prg.WaitForExit(10 * 1000))
                            {
                                try
                                {
                                    prg.CloseMainWindow();
                                }
                                catch { }
                                // A front end gets one minute after the close request instead of
                                // five.
                                if (!prg.WaitForExit(1 * 60 * 1000))
                                {
                                    try
                                    {
                                        prg.Kill();
                                    }
                                    catch (InvalidOperationException) { }
                                    catch
                                    {
                                        throw new System.TimeoutException();
                                    }
                                }
                            }
                        }
                        // Fixed ten-second pause after the old process has been handled, before
                        // any file in the working directory is deleted.
                        Thread.Sleep(10000);
                        try
                        {
                            foreach (Thread t in prg.Threads)
                            {
                                try
                                {
                                    t.Abort();
                                    t.Join();
                                }
                                catch { }
                            }
                        }
                        catch { }
                    }
                }
                // Vidage du WorkingDir
                bool brk = false;
                string[] sAr;
                // Only top-level files are deleted here. Paths containing update-polaris.txt or
                // update.bat are kept because the log and the batch file were just written there,
                // and a failed deletion is logged without stopping the loop.
                sAr = Directory.GetFiles(Params.WorkingDir, "*.*");
                foreach (string s in sAr)
                {
                    if (!s.ToLower().Contains("update-polaris.txt") && !s.ToLower().Contains("update.bat"))
                    {
                        try
                        {
                            File.Delete(s);
                        }
                        catch
                        {
                            Logs("Erreur delete : " + s);
                        }
                    }
                }
                // Vidage des dossiers
                sAr = Directory.GetDirectories(Params.WorkingDir, "*.*");
                foreach (string s in sAr)
                {
                    // In front-end mode, folders whose name contains contents, cache, local or log
                    // are kept; in other modes every subfolder is deleted.
                    if (Params.ExeMode != UpdateParams.ExecutingMethod.FrontEnd ||
                        !(Path.GetFileName(s).ToLower().Contains("contents") ||
                        Path.GetFileName(s).ToLower().Contains("cache") ||
                        (Path.GetFileName(s).ToLower().Contains("local") | Path.GetFileName(s).ToLower().Contains("log"))))
                        try
                        {
                            Directory.Delete(s, true);
                        }
                        catch
                        {
                            Logs("Erreur delete : " + s);
                        }
                }

                // brk is still false here; it becomes true only when UpdateFile reports a file
                // that failed every attempt, and the loop still copies the remaining files after
                // that.
                if (!brk)
                {
                    Logs("Copie des nouveaux fichiers...");
                    int SrcFilesIndex = 0;
                    foreach (String sf in SourceFiles)
                    {
                        // Integer percentage of files already handled: before the 25th of 200
                        // files, 24 * 100 / 200 = 12.
                        if (feUpdate != null)
                            feUpdate.Progress = SrcFilesIndex*100/SourceFiles.Length;
                        // Removing PatchPath turns each full source path into a path relative to
                        // both roots, so C:\p\sub\a.dll with PatchPath C:\p\ becomes sub\a.dll.
                        if (UpdateFile(sf.Replace(PatchPath, ""), PatchPath, Params.WorkingDir))
                            brk = true;
                        SrcFilesIndex++;
                    }
                }

                if (!brk)
                {
                    // The program is restarted only when every file was copied; otherwise the
                    // exception below ends the update with -1 and nothing is started.
                    switch (Params.ExeMode)
                    {
                        case UpdateParams.ExecutingMethod.FrontEnd :
                        case UpdateParams.ExecutingMethod.Console :
                            ProcessStartInfo startInfo = new ProcessStartInfo();
                            startInfo.FileName = Params.ExeFullFile;
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                            {
                                // Under Mono a managed .exe given as FileName is started through
                                // mono; relative names are resolved against WorkingDir.
                                if (!startInfo.FileName.StartsWith("/"))
                                    startInfo.FileName = Params.WorkingDir + startInfo.FileName;
                            }
                            // A front end with a Host gets the auto-connection values as
                            // arguments, so Host srv and Port 3000 give "host=srv" port=3000
                            // followed by the quoted user and pass. A console program with a
                            // ConfFile gets a single quoted conf= argument instead.
                            if (Params.ExeMode == UpdateParams.ExecutingMethod.FrontEnd && Params.Host != "")
                            {
                                startInfo.Arguments = String.Format(@"""host={0}"" port={1} ""user={2}"" ""pass={3}""",
                                    Params.Host, Params.Port, Params.User, Params.Password);
                            }
                            if (Params.ExeMode == UpdateParams.ExecutingMethod.Console && Params.ConfFile != "")
                            {
                                startInfo.Arguments = String.Format(@"""conf={0}""", Params.ConfFile);
                            }
                            Logs(String.Format("Lancement «{0}»...", startInfo.FileName));
                            Process.Start(startInfo);
                        break;
                        
                        // A failure to start the service is only logged, so the update still ends
                        // with exit code 0.
                        case UpdateParams.ExecutingMethod.Service :
                            try
                            {
                                Logs("Lancement du service...");
                                ServiceController serviceControler = new ServiceController(Params.ServiceName);
                                serviceControler.Start();
                                serviceControler.Close();
                            }
                            catch (Exception e) { Logs("ERR : " + Params.ServiceName + " : " + e.ToString()); }
                        break;
                    }
                    Logs("Lancement effectué !");
                }
                else throw new Exception("Copie incomplète, le programme n'est pas relancé");
            }
            catch (Exception e)
            {
                Logs("ERR : " + e.Message);
                StopUpdate(-1);
                return;
            }
            StopUpdate(0);
        }

        /// <summary>
        /// Collects the text of every ZonePath element in an XML file: after ReadToFollowing lands
        /// on the element, Read moves to its content, whose Value is added. A missing file gives an
        /// empty array, and any read or parse error is swallowed, returning the values gathered
        /// before it.
        /// </summary>
        public static string[] GetRepConfigVars(string repdconffile)
        {
            List<string> vars = new List<string>();
            if (System.IO.File.Exists(repdconffile))
            {
                try
                {
                    FileStream f = System.IO.File.Open(repdconffile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                    try
                    {
                        XmlReader xr = XmlReader.Create(f);
                        try
                        {
                            while (xr.ReadToFollowing("ZonePath"))
                            {
                                xr.Read();
                                vars.Add(xr.Value);
                            }
                        }
                        finally { xr.Close(); }
                    }
                    finally { f.Close(); }
                }
                catch { }
            }
            return vars.ToArray();
        }
    }
}
