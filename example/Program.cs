/*
 * Runs the validator on each command-line file path and prints the path with its boolean result.
 */
using System;

class Program
{
    static void Main(string[] args)
    {
        var validador = new MUValidarAssinaturaNFe.MUValidarAssinaturaNFe();
        foreach (string arquivo in args)
            Console.WriteLine(arquivo + ": " + validador.ValidarAssinaturaDigNFe(arquivo));
    }
}
