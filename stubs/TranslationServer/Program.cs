// Stand-in translation server: serves Google's web endpoint, Google Cloud Translation v2 and DeepL's
// /v2/translate on 127.0.0.1 at the port given (default 5080) until it is stopped.
using System;
using System.Threading;
using TranslationServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
using var server = new StandInServer(port);
server.Start();
Console.WriteLine($"Stand-in translation server on {server.Url}");
Thread.Sleep(Timeout.Infinite);
