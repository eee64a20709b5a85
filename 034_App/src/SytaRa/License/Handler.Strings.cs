using System.Reflection;
using System.Runtime.CompilerServices;

namespace SytaRa.License
{
    public sealed partial class Handler
    {
        private static void RegisterInstance(Handler instance)
        {
            x.Bootstrapper.RegisterInstance(instance);
        }

        // Hidden texts of the calling assembly, read through GetValue<string> like every other id.
        public static string STR14
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(14, Assembly.GetCallingAssembly()); }
        }
        public static string STR19
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(19, Assembly.GetCallingAssembly()); }
        }
        public static string STR147
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(147, Assembly.GetCallingAssembly()); }
        }
        public static string STR195
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(195, Assembly.GetCallingAssembly()); }
        }
        public static string STR253
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(253, Assembly.GetCallingAssembly()); }
        }
        public static string STR290
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(290, Assembly.GetCallingAssembly()); }
        }
        public static string STR327
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(327, Assembly.GetCallingAssembly()); }
        }
        public static string STR419
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(419, Assembly.GetCallingAssembly()); }
        }
        public static string STR498
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(498, Assembly.GetCallingAssembly()); }
        }
        public static string STR572
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(572, Assembly.GetCallingAssembly()); }
        }
        public static string STR584
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(584, Assembly.GetCallingAssembly()); }
        }
        public static string STR598
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(598, Assembly.GetCallingAssembly()); }
        }
        public static string STR616
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(616, Assembly.GetCallingAssembly()); }
        }
        public static string STR663
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(663, Assembly.GetCallingAssembly()); }
        }
        public static string STR691
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(691, Assembly.GetCallingAssembly()); }
        }
        public static string STR699
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(699, Assembly.GetCallingAssembly()); }
        }
        public static string STR730
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(730, Assembly.GetCallingAssembly()); }
        }
        public static string STR784
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(784, Assembly.GetCallingAssembly()); }
        }
        public static string STR824
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(824, Assembly.GetCallingAssembly()); }
        }
        public static string STR889
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(889, Assembly.GetCallingAssembly()); }
        }
        public static string STR950
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(950, Assembly.GetCallingAssembly()); }
        }
        public static string STR995
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(995, Assembly.GetCallingAssembly()); }
        }
        public static string STR1060
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1060, Assembly.GetCallingAssembly()); }
        }
        public static string STR1093
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1093, Assembly.GetCallingAssembly()); }
        }
        public static string STR1168
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1168, Assembly.GetCallingAssembly()); }
        }
        public static string STR1191
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1191, Assembly.GetCallingAssembly()); }
        }
        public static string STR1261
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1261, Assembly.GetCallingAssembly()); }
        }
        public static string STR1276
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1276, Assembly.GetCallingAssembly()); }
        }
        public static string STR1297
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1297, Assembly.GetCallingAssembly()); }
        }
        public static string STR1311
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1311, Assembly.GetCallingAssembly()); }
        }
        public static string STR1341
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1341, Assembly.GetCallingAssembly()); }
        }
        public static string STR1352
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1352, Assembly.GetCallingAssembly()); }
        }
        public static string STR1480
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1480, Assembly.GetCallingAssembly()); }
        }
        public static string STR1484
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1484, Assembly.GetCallingAssembly()); }
        }
        public static string STR1489
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1489, Assembly.GetCallingAssembly()); }
        }
        public static string STR1576
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1576, Assembly.GetCallingAssembly()); }
        }
        public static string STR1759
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1759, Assembly.GetCallingAssembly()); }
        }
        public static string STR1760
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1760, Assembly.GetCallingAssembly()); }
        }
        public static string STR1769
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1769, Assembly.GetCallingAssembly()); }
        }
        public static string STR1773
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1773, Assembly.GetCallingAssembly()); }
        }
        public static string STR1887
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1887, Assembly.GetCallingAssembly()); }
        }
        public static string STR1900
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1900, Assembly.GetCallingAssembly()); }
        }
        public static string STR1913
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1913, Assembly.GetCallingAssembly()); }
        }
        public static string STR1930
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1930, Assembly.GetCallingAssembly()); }
        }
        public static string STR1998
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(1998, Assembly.GetCallingAssembly()); }
        }
        public static string STR2025
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2025, Assembly.GetCallingAssembly()); }
        }
        public static string STR2026
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2026, Assembly.GetCallingAssembly()); }
        }
        public static string STR2103
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2103, Assembly.GetCallingAssembly()); }
        }
        public static string STR2213
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2213, Assembly.GetCallingAssembly()); }
        }
        public static string STR2215
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2215, Assembly.GetCallingAssembly()); }
        }
        public static string STR2225
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2225, Assembly.GetCallingAssembly()); }
        }
        public static string STR2263
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2263, Assembly.GetCallingAssembly()); }
        }
        public static string STR2265
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2265, Assembly.GetCallingAssembly()); }
        }
        public static string STR2272
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2272, Assembly.GetCallingAssembly()); }
        }
        public static string STR2317
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2317, Assembly.GetCallingAssembly()); }
        }
        public static string STR2354
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2354, Assembly.GetCallingAssembly()); }
        }
        public static string STR2375
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2375, Assembly.GetCallingAssembly()); }
        }
        public static string STR2399
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2399, Assembly.GetCallingAssembly()); }
        }
        public static string STR2403
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2403, Assembly.GetCallingAssembly()); }
        }
        public static string STR2409
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2409, Assembly.GetCallingAssembly()); }
        }
        public static string STR2414
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2414, Assembly.GetCallingAssembly()); }
        }
        public static string STR2436
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2436, Assembly.GetCallingAssembly()); }
        }
        public static string STR2447
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2447, Assembly.GetCallingAssembly()); }
        }
        public static string STR2464
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2464, Assembly.GetCallingAssembly()); }
        }
        public static string STR2467
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2467, Assembly.GetCallingAssembly()); }
        }
        public static string STR2485
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2485, Assembly.GetCallingAssembly()); }
        }
        public static string STR2589
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2589, Assembly.GetCallingAssembly()); }
        }
        public static string STR2590
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2590, Assembly.GetCallingAssembly()); }
        }
        public static string STR2594
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2594, Assembly.GetCallingAssembly()); }
        }
        public static string STR2597
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2597, Assembly.GetCallingAssembly()); }
        }
        public static string STR2615
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2615, Assembly.GetCallingAssembly()); }
        }
        public static string STR2655
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2655, Assembly.GetCallingAssembly()); }
        }
        public static string STR2656
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2656, Assembly.GetCallingAssembly()); }
        }
        public static string STR2663
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2663, Assembly.GetCallingAssembly()); }
        }
        public static string STR2682
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2682, Assembly.GetCallingAssembly()); }
        }
        public static string STR2762
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2762, Assembly.GetCallingAssembly()); }
        }
        public static string STR2772
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2772, Assembly.GetCallingAssembly()); }
        }
        public static string STR2816
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2816, Assembly.GetCallingAssembly()); }
        }
        public static string STR2825
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2825, Assembly.GetCallingAssembly()); }
        }
        public static string STR2849
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2849, Assembly.GetCallingAssembly()); }
        }
        public static string STR2861
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2861, Assembly.GetCallingAssembly()); }
        }
        public static string STR2983
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(2983, Assembly.GetCallingAssembly()); }
        }
        public static string STR3005
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3005, Assembly.GetCallingAssembly()); }
        }
        public static string STR3027
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3027, Assembly.GetCallingAssembly()); }
        }
        public static string STR3065
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3065, Assembly.GetCallingAssembly()); }
        }
        public static string STR3067
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3067, Assembly.GetCallingAssembly()); }
        }
        public static string STR3110
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3110, Assembly.GetCallingAssembly()); }
        }
        public static string STR3239
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3239, Assembly.GetCallingAssembly()); }
        }
        public static string STR3294
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3294, Assembly.GetCallingAssembly()); }
        }
        public static string STR3312
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3312, Assembly.GetCallingAssembly()); }
        }
        public static string STR3314
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3314, Assembly.GetCallingAssembly()); }
        }
        public static string STR3364
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3364, Assembly.GetCallingAssembly()); }
        }
        public static string STR3377
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3377, Assembly.GetCallingAssembly()); }
        }
        public static string STR3380
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3380, Assembly.GetCallingAssembly()); }
        }
        public static string STR3428
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3428, Assembly.GetCallingAssembly()); }
        }
        public static string STR3445
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetValue<string>(3445, Assembly.GetCallingAssembly()); }
        }
    }
}
