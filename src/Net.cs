/*
 * Broadcasts the outcome of each staff ability over one routed RPC, so that every client, the
 * caster's included, shows it. Send writes the Kind as an int and then lets the caller write its
 * fields. Receive reads the Kind back and hands the rest to the matching Show or Begin method. In
 * each case the reads must match the caster's writes in count, type and order. Register must run
 * before any message can arrive; while the RPC system is absent, Send does nothing.
 */
using System;
using UnityEngine;

namespace Staffs
{
    /// <summary>
    /// Tells every player what a staff's ability has done, so that each can show it.
    /// </summary>
    internal static class Net
    {
        /// <summary>
        /// Sender and receiver register and call the same name; a client registered under another
        /// name would never receive these messages.
        /// </summary>
        private const string RpcName = "PridaNia_Ability";

        /// <summary>
        /// What each message is.
        /// </summary>
        public enum Kind
        {
            Bolt,
            Strike,
            Summon,
            Freeze,
            Storm,
            Roses,
            Lantern,
            Clarity,
            Force,
            Life,
            Light,
            Stone,
            Gravity,
            Ember,
            EmberHit,
            Mind,
            Illness,
            Night,
            Hail,
            Sun,
            Release,
            TimeSlow,
            TimeStop,
        }

        public static void Register()
        {
            // Without the routed RPC system, nothing is registered and incoming messages for this
            // name are not handled.
            if (ZRoutedRpc.instance == null)
            {
                return;
            }

            ZRoutedRpc.instance.Register<ZPackage>(RpcName, Receive);
        }

        /// <summary>
        /// Tells everyone — this machine included — what has happened.
        /// </summary>
        public static void Send(Kind kind, Action<ZPackage> write)
        {
            if (ZRoutedRpc.instance == null)
            {
                return;
            }

            // The kind goes first so Receive can choose a case before reading anything else, and
            // the write callback must add exactly the fields that case reads.
            ZPackage package = new ZPackage();
            package.Write((int) kind);
            write(package);

            // Routed to everybody, so the caster's own client also runs Receive and shows the
            // effect the same way as the others.
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcName, new object[] { package });
        }

        private static void Receive(long sender, ZPackage package)
        {
            try
            {
                // A number outside the enum matches no case, and the rest of the package is left
                // unread.
                Kind kind = (Kind) package.ReadInt();
                switch (kind)
                {
                    case Kind.Bolt:
                        // C# evaluates arguments left to right, so the nested reads take the two
                        // vectors and the bool in their written order.
                        NegativeEnergy.ShowBolt(package.ReadVector3(), package.ReadVector3(),
                                                package.ReadBool());
                        break;

                    case Kind.Strike:
                        NegativeEnergy.ShowStrike(package.ReadVector3(), package.ReadSingle());
                        break;

                    case Kind.Summon:
                        Summons.ShowArrival(package.ReadVector3(), package.ReadSingle());
                        break;

                    case Kind.Freeze:
                        TimeFreeze.Show(package.ReadVector3(), package.ReadSingle());
                        break;

                    case Kind.Storm:
                        Storm.Begin(package.ReadVector3(), package.ReadSingle(), false);
                        break;

                    case Kind.Clarity:
                        Storm.Begin(package.ReadVector3(), package.ReadSingle(), true);
                        break;

                    case Kind.Lantern:
                        // The fields are read in order into locals because SoulLantern.Begin takes
                        // them only after the optional push is settled.
                        long caster = package.ReadLong();
                        Vector3 at = package.ReadVector3();
                        float radius = package.ReadSingle();
                        float seconds = package.ReadSingle();
                        // Older senders leave the last value out.
                        float push = package.GetPos() < package.Size() ? package.ReadSingle() : 0f;
                        // A message without the push passes 0 here.
                        SoulLantern.Begin(caster, at, radius, seconds, push);
                        break;

                    case Kind.TimeSlow:
                    // Both kinds share one layout of fields, with the same reads in the same
                    // order.
                    case Kind.TimeStop:
                        TimeBubble.Receive(package.ReadLong(), package.ReadVector3(), package.ReadSingle(),
                                           package.ReadSingle(), package.ReadSingle(), package.ReadBool(),
                                           package.ReadBool());
                        break;

                    case Kind.Force:
                        ForcePush.Show(package.ReadVector3(), package.ReadSingle());
                        break;

                    case Kind.Life:
                        Life.Show(package.ReadVector3());
                        break;

                    case Kind.Light:
                        Beacon.Begin(package.ReadLong(), package.ReadVector3(), package.ReadSingle());
                        break;

                    case Kind.Stone:
                        StoneWall.Show(package.ReadVector3(), package.ReadSingle());
                        break;

                    case Kind.Gravity:
                        Gravity.Begin(package.ReadVector3(), package.ReadSingle(), package.ReadSingle(),
                                      package.ReadBool());
                        break;

                    case Kind.Ember:
                        Ember.Show(package.ReadLong(), package.ReadVector3(), package.ReadVector3(),
                                   package.ReadVector3(), package.ReadSingle(), package.ReadSingle(),
                                   package.ReadSingle());
                        break;

                    case Kind.EmberHit:
                        Darkness.ShowBurst(package.ReadVector3());
                        break;

                    case Kind.Mind:
                        Minds.Show(package.ReadVector3(), package.ReadSingle(), package.ReadBool());
                        break;

                    case Kind.Illness:
                        Illness.Begin(package.ReadLong(), package.ReadVector3(), package.ReadSingle(),
                                      package.ReadSingle());
                        break;

                    case Kind.Night:
                        Night.Begin(package.ReadVector3(), package.ReadSingle(), false);
                        break;

                    case Kind.Sun:
                        Night.Begin(package.ReadVector3(), package.ReadSingle(), true);
                        break;

                    case Kind.Release:
                        // ShowRelease reads its own fields from the package, since their number is
                        // not fixed here.
                        Summons.ShowRelease(package);
                        break;

                    case Kind.Hail:
                        Hail.Show(package.ReadVector3(), package.ReadSingle(), package.ReadSingle());
                        break;

                    case Kind.Roses:
                        Roses.Begin(package.ReadVector3(), package.ReadSingle(), package.ReadSingle(),
                                    package.ReadSingle());
                        break;
                }
            }
            catch (Exception e)
            {
                StaffsPlugin.Log.LogWarning($"A message about a staff's ability could not be read: {e.Message}");
            }
        }
    }
}
