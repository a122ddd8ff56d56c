#!/usr/bin/env bash
# Builds everything, then runs each test class in a test host of its own: the game keeps its state
# in statics (one world, one server, one default log per process), as one running program would.
set -u
cd "$(dirname "$0")/.."
dotnet build Cuby.sln -nologo -v q || exit 1
passed=0; failed=0
for class in $(grep -ho "public \(sealed \)\?class [A-Za-z]*Tests\b" tests/Cuby.Tests/*.cs | awk '{print $NF}' | sort); do
  out=$(dotnet test tests/Cuby.Tests/Cuby.Tests.csproj --no-build --filter "FullyQualifiedName~Cuby.Tests.$class" 2>&1)
  echo "$out" | grep -A2 -E "\[FAIL\]|Error Message|^\s+[A-Za-z.]+Exception|Passed!|Failed!|aborted"
  p=$(echo "$out" | sed -n 's/.*Passed: *\([0-9]*\),.*/\1/p' | tail -1)
  f=$(echo "$out" | sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p' | tail -1)
  if [ -z "$p" ] || echo "$out" | grep -q "aborted"; then echo "$class: test run aborted"; f=$(( ${f:-0} + 1 )); fi
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
