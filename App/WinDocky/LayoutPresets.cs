/*
 * Holds built-in layouts as JSON strings for the layout serializer. Each layout lists its windows,
 * one panel tree per window, and a list of tab locations with normalized window and panel areas.
 * LayoutAutoSave loads the first entry when no layout is stored under its own name. LayoutManager
 * later reads the tab locations to reopen tabs near where they sat.
 */
using UnityEngine;

namespace WinDocky
{
    public static class LayoutPresets
    {
        /// <summary>
        /// Index of the layout treated as default. It is 0, the same entry LayoutAutoSave falls
        /// back to.
        /// </summary>
        public const int DefaultIndex = 0;

        /// <summary>
        /// The single entry is named "Default" and describes one window covering the whole root
        /// area (x 0, y 0, width 1, height 1). That window holds one non-vertical panel of size 1.0
        /// with a single content ID, tab index 0 active and no children. DefaultTabLocation is
        /// null. Each TabLocations entry pairs a content ID with a NormalizedWindowArea and a
        /// NormalizedPanelArea. The content ID in the window's panel also appears there with
        /// full-area window and panel rects. Values such as 2.45254146E-08 are effectively zero
        /// next to the 0.1 and 0.15 thresholds LayoutManager compares against.
        /// </summary>
        public static readonly string[] Layouts = new[]
        {
            "{\"Name\":\"Default\"," +
            "\"Windows\":" +
            "[{\"NormalizedArea\":{\"x\":0.0,\"y\":0.0,\"width\":1.0,\"height\":1.0},\"Panel\":{\"Size\":1." +
            "0,\"ContentIds\":[\"32a22be7-0e43-4644-9f26-a4777cc3c986\"],\"ActiveTabIndex\":0,\"IsVertical\":false,\"" +
            "Children\":null}}]," +
            "\"DefaultTabLocation\":null," +
            "\"TabLocations\":[" +
            "{\"ID\":\"dc4ec0e1-2428-4ad0-84d7-6fd367e6422e\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":2.45254146E-08,\"y\":3.04743644E-08,\"" +
            "width\":0.185265139,\"height\":1.0}}," +
            "{\"ID\":\"4596b923-3e13-4efc-9591-cd01955450a8\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":2.04378452E-08,\"y\":3.04743644E-08,\"" +
            "width\":0.99999994,\"height\":1.0}}," +
            "{\"ID\":\"32a22be7-0e43-4644-9f26-a4777cc3c986\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":1.0,\"height\":" +
            "1.0}}," +
            "{\"ID\":\"8be0d654-c5fc-420a-bf90-bc4d76498991\",\"NormalizedWindowArea\":{\"x\":0.217298046,\"y\":0" +
            ".300062478,\"width\":0.29274416,\"height\":0.479026079},\"NormalizedPanelArea\":{\"x\":0.504576266,\"" +
            "y\":6.102292E-08,\"width\":0.495423615,\"height\":0.9999998}}," +
            "{\"ID\":\"110f5dd2-5f7e-4c81-8f0b-3cbf8dad5787\",\"NormalizedWindowArea\":{\"x\":0.217298046,\"y\":0" +
            ".300062478,\"width\":0.29274416,\"height\":0.479026079},\"NormalizedPanelArea\":{\"x\":0.0,\"" +
            "y\":0.0,\"width\":1.0,\"height\":1.0}}," +
            "{\"ID\":\"3686ea80-842c-401f-b5ca-df4d4bb4dc46\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.7530797,\"y\":3.04743644E-08,\"wid" +
            "th\":0.246920288,\"height\":1.0}}," +
            "{\"ID\":\"edcea3f9-9f71-44a8-98e7-6b9a2ead54a7\",\"NormalizedWindowArea\":{\"x\":0.335654527,\"y\":0" + ".2707927,\"width\":0.271822751,\"height\":0.47222054},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0" +
            ",\"width\":1.0,\"height\":1.0}}," +
            "{\"ID\":\"38e33301-f891-4dd3-8996-cc4a7ff93d08\",\"NormalizedWindowArea\":{\"x\":0.335654527,\"y\":0" + ".2707927,\"width\":0.271822751,\"height\":0.47222054},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0" +
            ",\"width\":1.0,\"height\":1.0}}," +
            "{\"ID\":\"56b2a0ba-83bd-4085-b7b9-1a14064a8f24\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":1.95703915E-08,\"y\":0.0,\"width\":0.2" +
            "175153,\"height\":1.0}}," +
            "{\"ID\":\"fc3b17c5-957b-4a88-909d-750f79bfbc50\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"457a44dd-1a92-41f9-abc6-1c044a991eeb\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.800732553,\"y\":0.0,\"width\":0.1992" +
            "67417,\"height\":1.0}}," +
            "{\"ID\":\"0fa0e197-6d03-4164-b3f0-ead67a80c70a\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":1.0,\"height\":" +
            "0.283939838}}," +
            "{\"ID\":\"382aed34-abb8-4d83-830e-b8e7f67b48a3\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":1.0,\"height\":" +
            "0.283939838}}," +
            "{\"ID\":\"7c9c8bae-a86c-4024-a97e-4455aff9a1ad\",\"NormalizedWindowArea\":{\"x\":0.6737475,\"y\":0" + ".622695,\"width\":0.2004008,\"height\":0.354609936},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0" +
            ",\"width\":1.0,\"height\":1.0}}," +
            "{\"ID\":\"dd0fb578-5c71-4415-9549-b72ba7fe9a5d\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.786646,\"y\":0.0,\"width\":0.2133539" +
            "92,\"height\":1.0}}," +
            "{\"ID\":\"5c80447e-0897-450f-8b88-57cf4c1993d1\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.8071578,\"y\":0.240445063,\"width\"" +
            ":0.192842335,\"height\":0.7595549}}," +
            "{\"ID\":\"8686a381-eedc-4f47-a598-75bbbdb5e4e0\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":8.243538E-09,\"y\":0.0,\"width\":0.155" +
            "205578,\"height\":1.0}}," +
            "{\"ID\":\"a2249136-e8f2-4c5f-a8ac-c2cae3b5c4c5\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":8.243538E-09,\"y\":0.0,\"width\":0.155" +
            "205578,\"height\":1.0}}," +
            "{\"ID\":\"34c109be-882c-4f80-841d-27ab64f510e5\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":8.243538E-09,\"y\":0.0,\"width\":0.155" +
            "205578,\"height\":1.0}}," +
            "{\"ID\":\"0f430a0e-48cc-4c50-9f2f-df3b64065c9a\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.210390851,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"a922ecda-cf15-4002-8a91-aa8fd45ca011\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"08794a10-2208-4125-80fd-2e92cbe1264e\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.786646,\"y\":0.0,\"width\":0.2133539" +
            "92,\"height\":1.0}}," +
            "{\"ID\":\"1e3f0e69-fbdc-43d1-b0dc-8fc2fba7d4ad\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":1.810595E-08,\"y\":0.0,\"width\":0.159" +
            "133732,\"height\":1.0}}," +
            "{\"ID\":\"0093384e-d309-4c8b-8adb-1b58a4c930a1\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"828381a6-301a-411c-b6a7-b81828654372\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":3.12549133E-08,\"y\":0.257752925,\"widt" +
            "h\":0.184258327,\"height\":0.7422472}}," +
            "{\"ID\":\"3f3240a5-a7d9-43a3-95f2-698184c13b1c\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"bf635db8-5afe-42c6-996a-087e54fff949\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"3eb68ef0-e202-4bbe-86b7-7996291cd81f\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"e8c2a42e-6fd5-4397-928a-2a8e12ff3643\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"15656f76-6323-4ac5-9a30-9c9126e7282d\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"42e8d53f-aabc-46cb-b1af-880333d1c45d\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"b3b5a85d-1dde-49bb-95fa-aeace13e43c9\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.153694347,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"53066e4b-9e5e-4dec-bc35-ceb96b6b94bf\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.6134833,\"y\":0.240445063,\"width\"" +
            ":0.192525521,\"height\":0.7595549}}," +
            "{\"ID\":\"ee50bbdf-544a-4bb4-ac48-67d92e593076\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":8.243538E-09,\"y\":0.0,\"width\":0.155" +
            "205578,\"height\":1.0}}," +
            "{\"ID\":\"02dcf261-f9c0-45e1-9b1e-dfe77f022636\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":0.0,\"width\":0.151854053,\"" +
            "height\":1.0}}," +
            "{\"ID\":\"6f91241c-7f1a-447f-b5bc-f42515670c9f\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.786646,\"y\":0.0,\"width\":0.2133539" +
            "92,\"height\":1.0}}," +
            "{\"ID\":\"675fa5ab-739c-4df2-89ab-7153b73066ac\",\"NormalizedWindowArea\":{\"x\":0.0,\"y\":0.0,\"wi" +
            "dth\":1.0,\"height\":1.0},\"NormalizedPanelArea\":{\"x\":0.0,\"y\":5.64617544E-08,\"width\":1.0" +
            ",\"height\":0.271288216}}]}"
        };
    }
}
