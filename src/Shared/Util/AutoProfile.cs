/*
 * Picks one name at random from a fixed list of animal and breed names each time Profile is
 * called. The array is rebuilt on every call and a new Random is created each time, so nothing is
 * shared between calls.
 */
using System;

namespace Ghost.Shared.Util
{
    public class AutoProfile
    {
        public string Profile()
        {
            // Entries are not unique: Lizard appears twice, so it is drawn twice as often as any
            // single-listed name.
            string[] nickNames = new string[] 
            { "Aardvark","Affenpinscher","Albatross","Angelfish","Ant","Anteater","Antelope","Armadillo","Avocet","Axolotl",
            "Baboon","Balinese","Bandicoot","Barb","Bat","Bear","Beetle","Binturong","Birman","Bison","Bloodhound",
            "Bobcat","Bongo","Buffalo","Burmese","Caiman","Camel","Caracal","Catfish","Spaniel","Centipede",
            "Cheetah","Chinchilla","Chinook","Cichlid","Coati","Cow","Crab","Cuscus","Dhole","Dingo",
            "Discus","Dolphon","Donkey","Drever","Duck","Dugong","Dunker","Eagle","Earwig","Echidna",
            "Emu","Falcon","Ferret","Fossa","Frog","Gar","Gerbil","Gibbon","Goat","Goose",
            "Gopher","Gorilla","Grouse","Guppy","Hamster","Harrier","Heron","Himalayan","Hyena","Ibis",
            "Indri","Jackal","Kakapo","Kiwi","Koala","Kudu","Ladybird","Lion","Lionfish","Lizard","Llama",
            "Lizard","Magpie","Macaw","Markhor","Mastiff","Meerkat","Mole","Molly","Mongrel","Moose",
            "Monkey","Moth","Mule","Newt","Numbat","Ocelot","Okapi","Olm","Ostrich","Otter","Parrot",
            "Peacock","Pig","Pika","Pike","Piranha","Pointer","Poodle","Possum","Prawn","Puffin","Pug",
            "Puma","Quail","Quoll","Rabbit","Raccoon","Ragdoll","Rat","Reindeer","Rhinoceros","Rottweiler",
            "Saola","Scorpion","Seal","Sheep","Shrimp","Siberian","Tang","Sanil","Snake","Skunk","Somali","Sparrow",
            "Sponge","Squid","Squirrel","Startfish","Stingray","Stoat","Swan","Tapir","Tetra","Tiger","Tiffany","Tortoise",
            "Toucan","Turkey","Tuatara","Uakari","Vulture","Wallaby","Weasel","Whippet","Wolf","Wombat","Wrasse","Yak","Zebra","Zebu","Zorse"};

            Random random = new Random();
            // The upper bound of Next is exclusive, so the index runs from 0 to Length - 1 and can
            // never pass the end of the array.
            return nickNames[random.Next(0, nickNames.Length)];
        }
    }
}
