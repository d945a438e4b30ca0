using System;
using System.Text;

/// <summary>
/// dotnet run --project player [SCENE]: builds the scene (menu when none is named) and reads one
/// command a line until the end of input, quit, or Application.Quit.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        Console.InputEncoding = Encoding.UTF8;
        var player = new Player(Console.Out);
        player.Start(args.Length > 0 ? args[0] : "menu");
        string line;
        while ((line = Console.ReadLine()) != null && player.Execute(line)) { }
    }
}
