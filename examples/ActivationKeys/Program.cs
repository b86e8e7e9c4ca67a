// The SDK's round trip: save a key for a product, check it, read it back, delete it.
// Usage: dotnet run --project examples/ActivationKeys -- PRODUCT KEY PASSPHRASE
using TorvaRen.Sdk;

if (args.Length != 3)
{
    Console.Error.WriteLine("Usage: ActivationKeys PRODUCT KEY PASSPHRASE");
    return 2;
}

(string product, string key, string passphrase) = (args[0], args[1], args[2]);
try
{
    ActivationKeyManager.SaveActivationKey(key, passphrase, product);
    Console.WriteLine($"Stored for {product}: {ActivationKeyManager.HasActivationKey(product)}");
    Console.WriteLine($"Read back: {ActivationKeyManager.ReadActivationKey(passphrase, product)}");
    Console.WriteLine($"Deleted: {ActivationKeyManager.DeleteActivationKey(product)}");
    Console.WriteLine($"Stored for {product}: {ActivationKeyManager.HasActivationKey(product)}");
    return 0;
}
catch (ArgumentException ex)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}
