// The start: does the phone's part. It starts the app on /MainPage.xaml, then takes one gesture a line from
// standard input (see README.md) and prints the screen after each; quit or the end of input closes the app.
using System;
using CurrencyNow;
using Microsoft.Phone.Controls;
using PhonePlatform;

Console.OutputEncoding = System.Text.Encoding.UTF8;
var app = new App();
var device = new Device(app.RootFrame);
device.launch(new Uri("/MainPage.xaml", UriKind.Relative));
Console.Write(device.screen());
string line;
while ((line = Console.ReadLine()) != null && device.gesture(line))
{
    Console.Write(device.screen());
}
device.close();
