// Starts the stand-in backend and card gateway (see Stub.cs) on this machine.
Backend.Stub.Create(args.FirstOrDefault() ?? "http://127.0.0.1:5100").Run();
