/*
 * Names the zones as enum members with explicit integer values and maps each zone to a level count
 * through one static switch. The MonoBehaviour declares no fields, so the lookup is called on the
 * type without an instance.
 */
using UnityEngine;

namespace bubbleraider
{
    public class Zones : MonoBehaviour
    {
        /// <summary>
        /// Every value is explicit, so listing order does not decide numbers: ZONE_BATTLE is 11
        /// though placed after 12 to 19, and TEST_ZONE is -1.
        /// </summary>
        public enum Zone
        {
            ZONE_BAZAAR = 0,
            ZONE_SPHINX = 1,
            ZONE_NEEDLE = 2,
            ZONE_THEBES = 3,

            ZONE_MARSHES = 4,
            ZONE_CARAVAN = 5,
            ZONE_OASIS = 6,
            ZONE_PYRAMIDS = 7,
            ZONE_ISIS = 8,
            ZONE_TOMB = 9,

            ZONE_TIMEATTACK = 10, 
            ZONE_RESERVED_12 = 12,
            ZONE_RESERVED_13 = 13,
            ZONE_RESERVED_14 = 14,
            ZONE_RESERVED_15 = 15,
            ZONE_RESERVED_16 = 16,
            ZONE_RESERVED_17 = 17,
            ZONE_RESERVED_18 = 18,
            ZONE_RESERVED_19 = 19,

            ZONE_BATTLE = 11,

            ZONE_PLCRASH = 20, //里拉船坞
            ZONE_BOATJOUR = 21, //归家之路
            ZONE_TREKFOREST = 22, //穿越森林 
            ZONE_ARCHSITE = 23, //贯穿遗址
            ZONE_STONEALLEY = 24, //展开奇遇
            ZONE_LLAMAFIELDS = 25,
            ZONE_RBALLTEMPLE = 26,
            ZONE_ENTERUNDER   = 27,
            ZONE_RIVERSCORP = 28,//爪河神庙
            ZONE_TREEOLIFE = 29,//生命之树
            TEST_ZONE = -1, //测试所有关卡
        }

        /// <summary>
        /// Groups zones into branches by level count, e.g. ZONE_PYRAMIDS goes to the 8 branch and
        /// returns 8.
        /// </summary>
        public static int howManyLevelForZone(Zone zone)
        {
            int max = 5;

            switch (zone)
            {
                case Zone.ZONE_BAZAAR:
                    max = 5;
                    break;
                case Zone.ZONE_SPHINX:
                    max = 6;
                    break;
                case Zone.ZONE_NEEDLE:
                case Zone.ZONE_THEBES:
                    max = 7;
                    break;
                case Zone.ZONE_MARSHES:
                case Zone.ZONE_CARAVAN:
                case Zone.ZONE_OASIS:
                case Zone.ZONE_PYRAMIDS:
                case Zone.ZONE_ISIS:
                case Zone.ZONE_TOMB:
                    max = 8;
                    break;
                // Zones with no case above get 10, including ZONE_TIMEATTACK, ZONE_BATTLE, the
                // reserved and 20 to 29 zones, TEST_ZONE, and ints cast to Zone without a named
                // member.
                default:
                    max = 10;
                    break;
            }

            return max;
        }
    }
}
