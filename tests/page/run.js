// Test helper: loads the question page saved at argv[2] in jsdom, runs its scripts as the embedded
// browser would, and prints each choice input's id, checked state and label classes as JSON.
const { JSDOM } = require("jsdom");
const fs = require("fs");

const dom = new JSDOM(fs.readFileSync(process.argv[2], "utf8"), { runScripts: "dangerously" });
const document = dom.window.document;
dom.window.addEventListener("load", () => setTimeout(() => {
	const inputs = [...document.querySelectorAll("input[type=radio], input[type=checkbox]")];
	console.log(JSON.stringify(inputs.map(i => ({ id: i.id, checked: i.checked, label: document.getElementById("lbl-" + i.id).className }))));
}, 0));
