// Stand-in for the phone's start: hands the command line and the console to the device of stubs/Phone.
return Phone.Device.Run(args, System.Console.In, System.Console.Out);
