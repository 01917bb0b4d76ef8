using System;
using Simple.FileEditor;
using Simple.FileFunctions;

namespace Simple.Example
{
    // Searches FOLDER (subfolders too) for TEXT, prints each file with its type,
    // then TEXT encrypted and decrypted again.
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: mono Simple.Example.exe FOLDER TEXT");
                return 1;
            }

            foreach (string file in Folders.DirSearch(args[0], true, false, false, false, args[1], null))
                Console.WriteLine(file + "  " + FileTypes.GetFileType(file));

            var crypt = new EncryptionUtility();
            string encrypted = crypt.Encrypt(args[1]);
            Console.WriteLine("encrypted: " + encrypted);
            Console.WriteLine("decrypted: " + crypt.Decrypt(encrypted));
            return 0;
        }
    }
}
