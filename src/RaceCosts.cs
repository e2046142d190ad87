/*
 * Looks up race payouts from a 20-row level table, picking the row nearest the given level and
 * paying diamonds online or gold against AI.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RaceCosts
{
    public static void GetCost(int Level, bool IsOnline, bool IsWon, out int Cost, out Cost.CostType CostType)
    {
        // Levels outside the table use its nearest end: 25 uses row 20, 0 uses row 1.
        Cost cost = List.OrderBy(x => Mathf.Abs(x.Level - Level)).ToList()[0];
        Cost = 0;
        CostType = IsOnline ? RaceCosts.Cost.CostType.Diamond : RaceCosts.Cost.CostType.Gold;
        // An online loss leaves Cost at 0 while CostType still reports Diamond.
        if(IsOnline)
        {
            if(IsWon)
            {
                Cost = cost.WinOnline;
            }
        }
        else
        {
            if(IsWon)
            {
                Cost = cost.WinAI;
            }
            else
            {
                Cost = cost.LoseAI;
            }
        }
    }

    public static List<Cost> List = new List<Cost>() { new Cost(1, 500, 25, 5),
 new Cost(2, 525, 30, 8),
 new Cost(3, 550, 35, 10),
 new Cost(4, 575, 40, 11),
 new Cost(5, 600, 45, 12),
 new Cost(6, 615, 50, 13),
 new Cost(7, 625, 55, 15),
 new Cost(8, 635, 60, 17),
 new Cost(9, 650, 61, 20),
 new Cost(10, 675, 62, 21),
 new Cost(11, 700, 63, 22),
 new Cost(12, 710, 64, 23),
 new Cost(13, 720, 65, 24),
 new Cost(14, 730, 66, 25),
 new Cost(15, 745, 67, 27),
 new Cost(16, 750, 68, 28),
 new Cost(17, 775, 69, 30),
 new Cost(18, 780, 70, 31),
 new Cost(19, 800, 71, 32),
 new Cost(20, 825, 75, 35)};

    public class Cost
    {
        public enum CostType { Diamond, Gold};
        public int Level;
        public int WinOnline;
        public int WinAI;
        public int LoseAI;

        /// <summary>
        /// The fourth argument is WinOnline, not the fourth field: row (3, 550, 35, 10) pays 550
        /// for an AI win, 35 for an AI loss and 10 for an online win.
        /// </summary>
        public Cost(int _Level, int _WinAI, int _LoseAI, int _WinOnline)
        {
            Level = _Level;
            WinOnline = _WinOnline;
            WinAI = _WinAI;
            LoseAI = _LoseAI;
        }
    }
}
