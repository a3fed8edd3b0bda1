/*
 * Pins the level count Zones.howManyLevelForZone gives each zone. Bazaar, Sphinx, Needle and
 * Thebes have 5, 6, 7 and 7. Six more listed zones have 8, and the time attack, battle and other
 * listed zones have 10.
 */
using Xunit;
using bubbleraider;
using Zone = bubbleraider.Zones.Zone;

public class ZoneTests : EngineTest
{
    [Fact]
    public void levels_per_zone()
    {
        Assert.Equal(5, Zones.howManyLevelForZone(Zone.ZONE_BAZAAR));
        Assert.Equal(6, Zones.howManyLevelForZone(Zone.ZONE_SPHINX));
        Assert.Equal(7, Zones.howManyLevelForZone(Zone.ZONE_NEEDLE));
        Assert.Equal(7, Zones.howManyLevelForZone(Zone.ZONE_THEBES));
        foreach (Zone zone in new[] { Zone.ZONE_MARSHES, Zone.ZONE_CARAVAN, Zone.ZONE_OASIS, Zone.ZONE_PYRAMIDS, Zone.ZONE_ISIS, Zone.ZONE_TOMB })
            Assert.Equal(8, Zones.howManyLevelForZone(zone));
        foreach (Zone zone in new[] { Zone.ZONE_TIMEATTACK, Zone.ZONE_BATTLE, Zone.ZONE_PLCRASH, Zone.ZONE_TREEOLIFE, Zone.TEST_ZONE })
            Assert.Equal(10, Zones.howManyLevelForZone(zone));
    }
}
