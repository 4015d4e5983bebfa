// A line of execution of a scenario: its root stage and its goto/return state.
public class ScenarioThread
{
    public string tag;
    public ScenarioStages.Stage root_stage;
    public bool stop_scenario;
    public string goto_label = string.Empty;
    public bool goto_loop;

    public ScenarioThread(string tag, ScenarioStages.Stage root_stage)
    {
        this.tag = tag;
        this.root_stage = root_stage;
    }
    public void SetGoto(string label, bool loop)
    {
        goto_label = label;
        goto_loop = loop;
    }
}
