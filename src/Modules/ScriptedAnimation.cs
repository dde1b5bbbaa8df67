// SkillStates/Sweep.cs imports this namespace without using anything from it; declaring it keeps
// that using valid. Nothing goes in it, so no name it holds can clash with the ones Sweep uses.
namespace ZabuzaMod.Modules.ScriptedAnimation
{
}
