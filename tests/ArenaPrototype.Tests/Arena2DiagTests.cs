using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Arena2DiagTests
{
    readonly ITestOutputHelper _out;
    public Arena2DiagTests(ITestOutputHelper o) { _out = o; }

    [Fact]
    public void Diag()
    {
        TestGame.Boot();
        TestGame.Click("Create New Character");
        TestGame.Click("Create");
        GameSession.Ensure().ApplyCharacter(CharacterRoster.GetAll()[0]);
        SceneFlow.EnterArena(GameSession.Instance.SelectedClass);
        TestGame.Frames(2);
        TestGame.Seconds(1f);
        string kill = System.Environment.GetEnvironmentVariable("DIAG_KILL") ?? "Player";
        if (kill != "none") GameObject.Find(kill).GetComponent<Health>().TakeDamage(1000f, GameObject.Find("Enemy DPS"));
        string[] names = { "Player", "Healer", "Enemy DPS", "Enemy Healer" };
        for (int t = 0; t < 60; t++)
        {
            var sb = new System.Text.StringBuilder($"t={t * 2,3} ");
            foreach (var n in names)
            {
                var go = GameObject.Find(n);
                var h = go.GetComponent<Health>();
                var m = go.GetComponent<ManaResource>();
                var p = go.transform.position;
                sb.Append($"| {n} ({p.x:0.0},{p.y:0.00},{p.z:0.0}) hp {h.Current:0}/{h.Max:0} mp {(m != null ? m.Current : -1):0} ");
            }
            var e = GameObject.Find("Enemy DPS").transform;
            sb.Append($"| losE->Healer {LineOfSight.HasLOS(e, GameObject.Find("Healer").transform, 1f, 0.9f)}");
            sb.Append($" ended {GameObject.Find("Player").GetComponent<RoundManager>().HasEnded}");
            _out.WriteLine(sb.ToString());
            TestGame.Seconds(2f);
        }
    }
}
