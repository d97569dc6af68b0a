/*
 * Three shapes an automation can take: line, box or polygon.
 */
namespace Automation
{
    public enum AutomationShape { Line, Box, Polygon }
}
